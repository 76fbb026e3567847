/*
 * A named mutex in the session's Local namespace marks the first copy of the studio. A later start
 * finds the mutex already there, broadcasts a registered window message that the first copy's
 * window is expected to handle, and quits. WinApi wraps the user32 calls for this and for bringing
 * a window to the front.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cupola360_Studio
{
    /// <summary>
    /// Lets one copy of the studio run: a second start asks the first one to come to the front
    /// with the WM_SHOWFIRSTINSTANCE message and then quits.
    /// </summary>
    static class SingleInstance
    {
        private const string app_id = "Cupola360_Studio-1f6e3c52-8a41-4b8e-9d57-2c0b7e61a9d4";
        /// <summary>
        /// RegisterWindowMessage returns the same id in every process for the same string, so both
        /// copies agree on the message number.
        /// </summary>
        public static readonly int WM_SHOWFIRSTINSTANCE = WinApi.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE|" + app_id);
        private static Mutex mutex;

        public static bool Start()
        {
            bool only_instance;
            // The mutex is requested as initially owned; only_instance is false when it already
            // existed. The static field keeps it alive for the whole run.
            mutex = new Mutex(true, "Local\\" + app_id, out only_instance);
            return only_instance;
        }

        public static void ShowFirstInstance()
        {
            // HWND_BROADCAST posts to every top-level window; windows that do not know the
            // registered id ignore it.
            WinApi.PostMessage((IntPtr)WinApi.HWND_BROADCAST, WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
        }

        public static void Stop()
        {
            // ReleaseMutex must run on the owning thread, which is the Main thread where Start
            // ran.
            mutex.ReleaseMutex();
        }
    }

    static class WinApi
    {
        public const int HWND_BROADCAST = 0xffff;
        public const int SW_SHOWNORMAL = 1;

        [DllImport("user32", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32")]
        public static extern bool ShowWindow(IntPtr hwnd, int cmd);

        [DllImport("user32")]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        public static void ShowToFront(IntPtr window)
        {
            // SW_SHOWNORMAL restores a minimized window before it is brought to the foreground.
            ShowWindow(window, SW_SHOWNORMAL);
            SetForegroundWindow(window);
        }
    }
}
