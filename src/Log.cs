/*
 * Appends timestamped lines to one log file and drops entries more detailed than the chosen level.
 * InitAppLog makes sure the data folder exists, reads LogLevel from config and opens RaCmd.log
 * there. It uses LogInfo when the setting is missing or can't be parsed, and LogVerbose when
 * verbose is asked for. Writes before Open are ignored; Dispose closes the writer and clears the
 * singleton.
 */
using System;
using System.IO;
using Cloud.Ra.Common;

namespace Cloud.Ra.Log
{
    /// <summary>
    /// Order matters: Write keeps an entry when its value is at most the chosen level, so LogNone
    /// (0) lets no entry through.
    /// </summary>
    public enum LoggingLevel
    {
        LogNone,
        LogFatal,
        LogError,
        LogWarning,
        LogNotice,
        LogInfo,
        LogDebug,
        LogTrace,
        LogVerbose
    }

    public class LogManager
    {
        private static LogManager instance;
        /// <summary>
        /// Lines reach the file when the writer flushes or is disposed.
        /// </summary>
        private StreamWriter writer;
        private LoggingLevel level;

        public static LogManager Instance() => instance ??= new LogManager();

        public void Open(string path, LoggingLevel logLevel)
        {
            // Shared for writing, so that a second RaCmd running at the same time can log too.
            writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            level = logLevel;
        }

        public LoggingLevel CurrentLogLevel() => level;

        public void SetLogLevel(LoggingLevel logLevel) => level = logLevel;

        public void LogFatal(string tag, string text, params object[] args) => Write(LoggingLevel.LogFatal, tag, text, args);

        /// <summary>
        /// The exception is added on a new line through its ToString, and with no arguments braces
        /// in either part stay as written.
        /// </summary>
        public void LogError(string tag, string text, Exception ex) => Write(LoggingLevel.LogError, tag, text + Environment.NewLine + ex, []);

        public void LogWarningException(string tag, string text, Exception ex) => Write(LoggingLevel.LogWarning, tag, text + Environment.NewLine + ex, []);

        public void LogNotice(string tag, string text, params object[] args) => Write(LoggingLevel.LogNotice, tag, text, args);

        public void LogInfo(string tag, string text, params object[] args) => Write(LoggingLevel.LogInfo, tag, text, args);

        public void LogDebug(string tag, string text, params object[] args) => Write(LoggingLevel.LogDebug, tag, text, args);

        public void LogTrace(string tag, string text, params object[] args) => Write(LoggingLevel.LogTrace, tag, text, args);

        public void LogVerbose(string tag, string text, params object[] args) => Write(LoggingLevel.LogVerbose, tag, text, args);

        private void Write(LoggingLevel entryLevel, string tag, string text, object[] args)
        {
            // Text without arguments is not a format, so its braces stay as they are.
            if (writer != null && entryLevel <= level)
                writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {entryLevel} {tag} {(args.Length == 0 ? text : string.Format(text, args))}");
        }

        public void Dispose()
        {
            // Works even if Open was never called.
            writer?.Dispose();
            instance = null;
        }
    }

    public static class RaLoggerConfig
    {
        public static void InitAppLog(bool verbose)
        {
            // FileMode.Append creates the file but not its folder, so the folder is made first.
            Directory.CreateDirectory(RaConfigStatic.DataFolder);
            if (!Enum.TryParse(RaConfig.Instance.Get("LogLevel"), out LoggingLevel level))
                level = LoggingLevel.LogInfo;
            LogManager.Instance().Open(Path.Combine(RaConfigStatic.DataFolder, RaConfigStatic.CmdProcessName + ".log"), verbose ? LoggingLevel.LogVerbose : level);
        }
    }
}
