/*
 * Keeps a table from command names to actions, checks the first argument against it and runs the
 * matching action under a machine-wide named mutex. The outcome is kept in an error code that
 * callers read afterwards with ErrorCode. ParseArguments only flags unknown names, and Execute
 * looks up args[0] without checking, so Execute relies on that name being registered. The output
 * mode comes from the "OutputMode" setting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cloud.Ra.Common;

namespace A
{
    public enum OutputMode
    {
        Console,
        Silent
    }

    public class CliRunner
    {
        /// <summary>
        /// Values follow declaration order, 0 to 3, and the tests expect them as exit codes:
        /// unknown command 1, mutex held 2, exception 3.
        /// </summary>
        public enum CliErrorCode
        {
            CommandSucceeded,
            UnknownCommand,
            SingleInstanceGlobalMutexNameIsUsed,
            UncatchedExceptionOccurred
        }

        private static CliRunner instance;
        private readonly Dictionary<string, Action> commands = [];
        /// <summary>
        /// Starts as CommandSucceeded (0) and is never reset; only ParseArguments and Execute
        /// change it.
        /// </summary>
        private CliErrorCode errorCode;

        public static CliRunner Instance() => instance ??= new CliRunner();

        /// <summary>
        /// "OutputMode=Silent" gives Silent; a missing key makes Get return null, TryParse fails,
        /// and the result is Console.
        /// </summary>
        public static OutputMode GetOutputMode() => Enum.TryParse(RaConfig.Instance.Get("OutputMode"), out OutputMode mode) ? mode : OutputMode.Console;

        /// <summary>
        /// Only UnknownCommand has its own text; any other code gives its enum name, such as
        /// "SingleInstanceGlobalMutexNameIsUsed".
        /// </summary>
        public static string ErrorMessage(CliErrorCode code) => code == CliErrorCode.UnknownCommand ? "Unknown command." : code.ToString();

        /// <summary>
        /// Registering the same name again replaces the earlier action.
        /// </summary>
        public void Register(string name, Action command) => commands[name] = command;

        public void ParseArguments(string[] args)
        {
            // Needs at least one argument, since args[0] is read directly.
            if (!commands.ContainsKey(args[0]))
                errorCode = CliErrorCode.UnknownCommand;
        }

        public void Execute(string[] args)
        {
            // One command at a time on the machine, whoever started it.
            using Mutex mutex = new Mutex(false, @"Global\" + RaConfigStatic.CmdProcessName);
            // A timeout of 0 does not block: if any other process holds the mutex, the command is
            // skipped at once.
            if (!mutex.WaitOne(0))
            {
                errorCode = CliErrorCode.SingleInstanceGlobalMutexNameIsUsed;
                return;
            }

            try
            {
                // An exception from the command still goes up to the caller, after the finally
                // block has released the mutex.
                commands[args[0]]();
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public CliErrorCode ErrorCode() => errorCode;

        /// <summary>
        /// A null separator means one space, so ["a", "b"] becomes "a b".
        /// </summary>
        public string FormatArguments(string[] args, string separator) => string.Join(separator ?? " ", args);
    }
}
