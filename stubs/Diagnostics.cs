// Stand-in for the crash-report and trace service that Ra reports to. That service is outside this
// program and can't be reached here: the clients keep their settings and send nothing.
namespace e
{
    public class DiagnosticsClient
    {
        public string Settings { get; private set; }

        public void Initialize(string settings) => Settings = settings;

        public void Configure(string settings) => Settings = settings;
    }

    public static class Diagnostics
    {
        private static DiagnosticsClient errorReporter;
        private static DiagnosticsClient tracer;

        public static DiagnosticsClient ErrorReporter() => errorReporter ??= new DiagnosticsClient();

        public static DiagnosticsClient Tracer() => tracer ??= new DiagnosticsClient();

        public static void Shutdown() => errorReporter = tracer = null;
    }
}
