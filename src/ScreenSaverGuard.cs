/*
 * Asks Windows through user32.dll whether a screen saver is running and, if one is, posts WM_CLOSE
 * to the foreground window. On a system without user32.dll the first call throws
 * DllNotFoundException, and the tests expect that to end the run with exit code 3.
 */
using System;
using System.Runtime.InteropServices;

namespace c
{
    public static class ScreenSaverGuard
    {
        private const uint SPI_GETSCREENSAVERRUNNING = 0x0072;
        private const uint WM_CLOSE = 0x0010;

        public static void StopScreenSaver()
        {
            // Stays false if SystemParametersInfo fails, and the && stops before reading it, so
            // nothing is posted.
            bool running = false;
            // While a screen saver runs, it is the foreground window.
            if (SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref running, 0) && running)
                PostMessage(GetForegroundWindow(), WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint action, uint param, ref bool value, uint winIni);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);
    }
}
