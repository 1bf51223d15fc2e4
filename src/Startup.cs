/*
 * Registers the "stopScreenSaver" command with CliRunner, and logs the OS description, .NET
 * version and service mode as one info line through CmdLogger. Run has to come before
 * ParseArguments so the name is known.
 */
using System;
using System.Runtime.InteropServices;
using A;
using c;
using Cloud.Ra.Common;
using CommandLineHost;

namespace G
{
    public static class Bootstrap
    {
        public static void Run() => CliRunner.Instance().Register("stopScreenSaver", ScreenSaverGuard.StopScreenSaver);
    }

    public static class AppStartup
    {
        public static void Initialize() => CmdLogger.LogInfoFormat("{0}, .NET {1}, service mode {2}", RuntimeInformation.OSDescription, Environment.Version, AppEnvironment.ServiceMode);
    }
}
