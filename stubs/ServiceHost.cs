// Stand-in for the connection to the Ra service, a program of its own that is not rebuilt here: it only
// looks for a running process of that name.
using System.Diagnostics;

namespace F
{
    public static class ServiceHost
    {
        private static bool running;

        public static void Start() => running = Process.GetProcessesByName("RaService").Length > 0;

        public static bool IsRunning() => running;

        public static void Stop() => running = false;
    }
}
