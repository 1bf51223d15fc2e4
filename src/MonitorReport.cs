/*
 * Builds one text line per display. On Windows, EnumDisplayMonitors calls back once per monitor
 * with its rectangle. Elsewhere, Xlib gives one line per screen of the default X display. ToString
 * joins the lines with "\n", so when no display can be opened the result is an empty string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace a
{
    public class MonitorReport
    {
        /// <summary>
        /// Matches the native callback: the monitor handle, the device context, the monitor
        /// rectangle passed by reference, and the caller's data.
        /// </summary>
        private delegate bool MonitorEnumProc(IntPtr monitor, IntPtr dc, ref Rect rect, IntPtr data);

        public override string ToString() => string.Join("\n", OperatingSystem.IsWindows() ? WindowsMonitors() : XScreens());

        private static List<string> WindowsMonitors()
        {
            List<string> lines = [];
            // Width is Right minus Left, so Left 0 and Right 1920 give 1920. Returning true asks
            // for the next monitor.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr monitor, IntPtr dc, ref Rect rect, IntPtr data) =>
            {
                lines.Add($"monitor {rect.Right - rect.Left}x{rect.Bottom - rect.Top}");
                return true;
            }, IntPtr.Zero);
            return lines;
        }

        // Elsewhere the monitors are the screens of the X display.
        private static List<string> XScreens()
        {
            List<string> lines = [];
            // A null name makes Xlib use the DISPLAY environment variable; a zero handle means no
            // connection.
            IntPtr display = XOpenDisplay(null);
            if (display == IntPtr.Zero)
                return lines;
            // Screens are numbered from 0, giving lines like "screen 0 1024x768" as the tests
            // expect.
            for (int i = 0; i < XScreenCount(display); i++)
                lines.Add($"screen {i} {XDisplayWidth(display, i)}x{XDisplayHeight(display, i)}");
            XCloseDisplay(display);
            return lines;
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order Left, Top, Right, Bottom, matching the
        /// native RECT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern bool EnumDisplayMonitors(IntPtr dc, IntPtr clip, MonitorEnumProc callback, IntPtr data);

        /// <summary>
        /// libX11 is loaded only when one of these is first called, which happens only off Windows.
        /// </summary>
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern int XScreenCount(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XDisplayWidth(IntPtr display, int screen);

        [DllImport("libX11.so.6")]
        private static extern int XDisplayHeight(IntPtr display, int screen);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);
    }
}
