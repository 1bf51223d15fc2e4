/*
 * Runs the built RaCmd.dll as a separate dotnet process with its own temporary data folder and
 * config text, then checks the exit code, standard error and RaCmd.log. On Linux, .NET takes
 * LocalApplicationData from XDG_DATA_HOME, so pointing that at the folder's parent makes
 * DataFolder this test's "Ra" folder. The cases cover no arguments, unknown and silenced commands,
 * missing user32, a held mutex, LogNone and a log that can't be opened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// One class, so that the runs that share the machine's Global\RaCmd mutex take turns.
public class RaCmdTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder.
    /// </summary>
    private readonly string raFolder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Ra");

    /// <summary>
    /// Read only after Run returns, when the child process has exited.
    /// </summary>
    private string Log => File.ReadAllText(Path.Combine(raFolder, "RaCmd.log"));

    private (int Code, string Output, string Error) Run(string config, params string[] args)
    {
        Directory.CreateDirectory(raFolder);
        File.WriteAllText(Path.Combine(raFolder, "Ra.config"), config);
        // The dll path comes first, followed by the command arguments.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "RaCmd.dll"), .. args]) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["XDG_DATA_HOME"] = Path.GetDirectoryName(raFolder);
        using Process process = Process.Start(start);
        // Both streams are read to the end before WaitForExit, so the exit code is taken after all
        // output is in.
        string output = process.StandardOutput.ReadToEnd();
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error);
    }

    [Fact]
    public void NoArgumentsLogsEachScreen()
    {
        // An empty config leaves every setting at its default.
        Assert.Equal(0, Run("").Code);
        Assert.Contains("Cmd application started. Build", Log);
        Assert.Contains("Command line args: \n", Log);
        Assert.Contains("CmdLine mode diagnostics\nMonitors:\nscreen 0 1024x768\nscreen 1 800x600\n", Log);
        Assert.Contains("Cmd application terminated. ExitCode: CommandSucceeded (0)", Log);
    }

    [Fact]
    public void UnknownCommandFailsAndIsSilentWhenAsked()
    {
        (int code, _, string error) = Run("", "nosuch");
        // Exit code 1 is UnknownCommand, and the message starts with the arguments joined by
        // spaces.
        Assert.Equal((1, "nosuch: Unknown command.\n"), (code, error));
        Assert.Contains("LogFatal RA_CMD nosuch: Unknown command.", Log);
        (code, _, error) = Run("OutputMode=Silent", "nosuch");
        // Silent mode removes the standard error line but keeps exit code 1.
        Assert.Equal((1, ""), (code, error));
    }

    [Fact]
    public void StopScreenSaverWithoutUser32Fails()
    {
        (int code, _, string error) = Run("", "stopScreenSaver");
        Assert.Equal(3, code);
        Assert.StartsWith("stopScreenSaver: Unable to load shared library 'user32.dll'", error);
        Assert.Contains("LogError RA_CMD RaCmd.Main\nSystem.DllNotFoundException", Log);
    }

    [Fact]
    public void SecondInstanceExitsQuietly()
    {
        using Mutex mutex = new Mutex(true, @"Global\RaCmd");
        (int code, _, string error) = Run("", "stopScreenSaver");
        // Released only after the child has exited, so the child finds the mutex held and ends
        // with code 2 and writes nothing to standard error.
        mutex.ReleaseMutex();
        Assert.Equal((2, ""), (code, error));
    }

    [Fact]
    public void LogNoneKeepsOnlyTermination()
    {
        Run("LogLevel=LogNone");
        // Assert.Single needs exactly one non-empty log line.
        Assert.EndsWith("LogNotice RA_CMD Cmd application terminated. ExitCode: CommandSucceeded (0)", Assert.Single(Log.Trim().Split('\n')));
    }

    [Fact]
    public void UnopenableLogReachesUnhandledHandler()
    {
        // A folder with the log file's name means the log file can't be opened for append.
        Directory.CreateDirectory(Path.Combine(raFolder, "RaCmd.log"));
        Assert.StartsWith("Unhandled application exception: ", Run("").Output);
    }
}
