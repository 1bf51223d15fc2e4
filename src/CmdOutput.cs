/*
 * Writes a command error as "args: message", sends it to CmdLogger.LogFatal when log is set, and
 * writes it to standard error unless CmdOutput.OutputMode is Silent. CmdState holds a separate
 * OutputMode that WriteError does not read.
 */
using System;
using A;
using CommandLineHost;

namespace C
{
    public static class CmdOutput
    {
        /// <summary>
        /// Console, the first enum value, until it is set.
        /// </summary>
        public static OutputMode OutputMode { get; set; }

        public static void WriteError(string[] args, string message, bool log, bool console)
        {
            // With args ["nosuch"] and "Unknown command." this gives "nosuch: Unknown command.",
            // the line the tests expect on standard error.
            string text = CliRunner.Instance().FormatArguments(args, null) + ": " + message;
            if (log)
                CmdLogger.LogFatal(text);
            if (console && OutputMode != OutputMode.Silent)
                Console.Error.WriteLine(text);
        }
    }

    public static class CmdState
    {
        public static OutputMode OutputMode { get; set; }
    }
}
