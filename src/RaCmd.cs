/*
 * Runs a command-line host process. Main sets up error reporting, tracing and logging, then starts
 * a service host. It hands the arguments to the CliRunner singleton, tears everything down and
 * returns the runner's error code as the process exit code. CmdLogger forwards every message to
 * the LogManager singleton under one fixed tag. On Windows, a lone "stopScreenSaver" argument
 * skips all of this and exits with 0. The LogManager is disposed only after the last message, both
 * on normal exit and in the unhandled-exception handler.
 */
using System;
using A;
using C;
using F;
using G;
using a;
using c;
using e;
using Cloud.Ra.Common;
using Cloud.Ra.Log;

namespace CommandLineHost
{
    internal static class CmdLogger
    {
        /// <summary>
        /// Tag attached to every entry this process writes, so its log lines can be told apart from
        /// other components sharing LogManager.
        /// </summary>
        private const string LogTag = "RA_CMD";

        public static void LogInfo(string message)
        {
            LogManager.Instance().LogInfo(LogTag, message);
        }

        public static void LogInfoFormat(string message, params object[] args)
        {
            LogManager.Instance().LogInfo(LogTag, message, args);
        }

        public static void LogDebug(string message)
        {
            LogManager.Instance().LogDebug(LogTag, message);
        }

        public static void LogDebugFormat(string message, params object[] args)
        {
            LogManager.Instance().LogDebug(LogTag, message, args);
        }

        public static void LogNotice(string message)
        {
            LogManager.Instance().LogNotice(LogTag, message);
        }

        public static void LogNoticeFormat(string message, params object[] args)
        {
            LogManager.Instance().LogNotice(LogTag, message, args);
        }

        public static void LogTrace(string message)
        {
            LogManager.Instance().LogTrace(LogTag, message);
        }

        public static void LogTraceFormat(string message, params object[] args)
        {
            LogManager.Instance().LogTrace(LogTag, message, args);
        }

        public static void LogFatal(string message)
        {
            LogManager.Instance().LogFatal(LogTag, message);
        }

        public static void LogError(string message, Exception ex)
        {
            LogManager.Instance().LogError(LogTag, message, ex);
        }

        public static void LogFatalFormat(string message, params object[] args)
        {
            LogManager.Instance().LogFatal(LogTag, message, args);
        }

        public static void LogVerbose(string message)
        {
            LogManager.Instance().LogVerbose(LogTag, message);
        }

        public static void LogWarningException(string message, Exception ex)
        {
            LogManager.Instance().LogWarningException(LogTag, message, ex);
        }

        public static void LogVerboseFormat(string message, params object[] args)
        {
            LogManager.Instance().LogVerbose(LogTag, message, args);
        }
    }

    internal class CmdProgram
    {
        // Handles the unhandled application exceptions
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The error is logged before the manager is disposed; reversed, the message would go
            // to an already disposed LogManager.
            LogUnhandledException(e.ExceptionObject);
            LogManager.Instance().Dispose();
        }

        private static void LogUnhandledException(object exceptionObject)
        {
            // The empty catch keeps a failure while logging from raising a second exception inside
            // the unhandled-exception handler.
            try
            {
                // The event supplies an object, not necessarily an Exception, so any other object
                // is wrapped using its ToString text and LogError still receives an Exception.
                Exception ex = (exceptionObject as Exception) ?? new Exception(exceptionObject.ToString());
                CmdLogger.LogError(RaConfigStatic.CmdProcessName + " Unhandled application exception", ex);
                Console.WriteLine("Unhandled application exception: " + ex.Message);
            }
            catch
            {
            }
        }

        public static int Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            // Checked before any diagnostics or logging setup, so the screen-saver path
            // initializes nothing; only the exception handler is already attached.
            if (TryStopScreenSaver(args))
                return 0;
            CliRunner.CliErrorCode exitCode = CliRunner.CliErrorCode.CommandSucceeded;
            Diagnostics.ErrorReporter().Initialize(AppEnvironment.ErrorReportSettings());
            Diagnostics.Tracer().Configure(AppEnvironment.TraceSettings());
            RaLoggerConfig.InitAppLog(false);
            LogStartup();
            Bootstrap.Run();
            CmdOutput.OutputMode = CliRunner.GetOutputMode();
            CmdState.OutputMode = CliRunner.GetOutputMode();

            try
            {
                ServiceHost.Start();
                // If the service host is not running after Start, service mode is switched off for
                // the rest of the run.
                if (!ServiceHost.IsRunning())
                    AppEnvironment.SetServiceMode(false);
                RaConfig.Instance.Idle();
                LanguageHelper.SetThreadCulture();
                AppStartup.Initialize();
                LogArguments(args);
                // With arguments, Execute runs only when parsing left the code at
                // CommandSucceeded, and any other code is then reported through CmdOutput.
                if (args.Length != 0)
                {
                    CliRunner.Instance().ParseArguments(args);
                    if (CliRunner.Instance().ErrorCode() == CliRunner.CliErrorCode.CommandSucceeded)
                        CliRunner.Instance().Execute(args);
                    // A SingleInstanceGlobalMutexNameIsUsed result still becomes the exit code but
                    // is not written as an error.
                    if (CliRunner.Instance().ErrorCode() != CliRunner.CliErrorCode.CommandSucceeded && CliRunner.Instance().ErrorCode() != CliRunner.CliErrorCode.SingleInstanceGlobalMutexNameIsUsed)
                        CmdOutput.WriteError(args, CliRunner.ErrorMessage(CliRunner.Instance().ErrorCode()), true, true);
                }
                else
                {
                    // With no arguments nothing is parsed or executed; only a monitor report is
                    // logged, and the exit code is whatever the runner currently reports.
                    CmdLogger.LogNotice($"CmdLine mode diagnostics\nMonitors:\n{new MonitorReport()}");
                }

                exitCode = CliRunner.Instance().ErrorCode();
            }
            catch (Exception ex)
            {
                // Any exception from startup, parsing or execution maps to
                // UncatchedExceptionOccurred and is both logged and written to the output.
                exitCode = CliRunner.CliErrorCode.UncatchedExceptionOccurred;
                CmdLogger.LogError(RaConfigStatic.CmdProcessName + ".Main", ex);
                CmdOutput.WriteError(args, ex.Message, true, true);
            }

            // Teardown runs after both the success and the caught-failure paths. LogTermination
            // disposes the LogManager before RaConfig is disposed.
            Diagnostics.Shutdown();
            ServiceHost.Stop();
            LogTermination(exitCode);
            RaConfig.Dispose();
            return (int)exitCode;
        }

        private static bool TryStopScreenSaver(string[] args)
        {
#pragma warning disable CA1416
            if (!OperatingSystem.IsWindows())
                return false;
#pragma warning restore CA1416
            // Matches only when the whole command line is exactly this one argument, compared
            // case-sensitively.
            if (args.Length == 1 && args[0] == "stopScreenSaver")
            {
                try
                {
                    ScreenSaverGuard.StopScreenSaver();
                }
                catch
                {
                }

                // Returns true even if StopScreenSaver threw, so Main still exits with 0.
                return true;
            }

            return false;
        }

        private static void LogStartup()
        {
            CmdLogger.LogNotice("**********************************************************************************************************");
            CmdLogger.LogNotice($"Cmd application started. {RaConfigStatic.BuildText("Build")}, {Environment.MachineName}/{Environment.UserName}");
        }

        private static void LogArguments(string[] args)
        {
            CmdLogger.LogNotice("Command line args: " + CliRunner.Instance().FormatArguments(args, null));
        }

        private static void LogTermination(CliRunner.CliErrorCode exitCode)
        {
            LogShutdownMessage($"Cmd application terminated. ExitCode: {exitCode} ({(int)exitCode})");
        }

        private static void LogShutdownMessage(string message)
        {
            // If logging is switched off, the level is raised to LogInfo so the termination notice
            // is still recorded; any other level is left unchanged.
            if (LogManager.Instance().CurrentLogLevel() == LoggingLevel.LogNone)
                LogManager.Instance().SetLogLevel(LoggingLevel.LogInfo);
            CmdLogger.LogNotice(message);
            // Disposal follows the notice because this is the last message Main logs.
            LogManager.Instance().Dispose();
        }
    }
}
