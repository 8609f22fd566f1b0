/*
 * Sends synthetic mouse-move messages across the taskbar's notification toolbar. It walks the
 * window chain from the taskbar down to the toolbar, reads the toolbar's client rectangle and
 * sends one move every 5 pixels in both directions. When the window or user32 cannot be reached,
 * it logs a warning instead of failing.
 */
using System;
using System.Runtime.InteropServices;

namespace Intel.SBA.Utils
{
    /// <summary>
    /// Icons of processes that ended without removing them stay in the notification area until the
    /// mouse passes over them; this passes the mouse over the whole area.
    /// </summary>
    public static class TrayIconCleaner
    {
        private const uint WM_MOUSEMOVE = 0x0200;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

            [DllImport("user32.dll")]
            public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        }

        public static void RemovePhantomIcons()
        {
            try
            {
                IntPtr window = NativeMethods.FindWindow("Shell_TrayWnd", null);
                foreach (var className in new[] { "TrayNotifyWnd", "SysPager", "ToolbarWindow32" })
                {
                    // Each lookup searches the children of the window that the previous step
                    // found.
                    window = NativeMethods.FindWindowEx(window, IntPtr.Zero, className, null);
                }
                RECT area;
                // The short-circuit skips GetClientRect on a zero handle, and area is used only
                // when that call succeeds.
                if (window == IntPtr.Zero || !NativeMethods.GetClientRect(window, out area))
                {
                    SbaLogger.Instance.Warning("The notification area of the taskbar was not found");
                    return;
                }

                // Client coordinates start at 0,0, so an area of 200 by 40 pixels takes 40 × 8 =
                // 320 messages.
                for (int x = area.Left; x < area.Right; x += 5)
                {
                    for (int y = area.Top; y < area.Bottom; y += 5)
                    {
                        // lParam holds y in the high 16 bits and x in the low 16 bits, as
                        // WM_MOUSEMOVE expects. For example, x=10 and y=3 give 0x3000A.
                        // SendMessage waits for the toolbar to handle each move.
                        NativeMethods.SendMessage(window, WM_MOUSEMOVE, IntPtr.Zero, (IntPtr)((y << 16) + x));
                    }
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Only a missing DLL or entry point is caught here; any other exception reaches
                // the caller.
                SbaLogger.Instance.Warning("The tray could not be reached: " + ex.Message);
            }
        }
    }
}
