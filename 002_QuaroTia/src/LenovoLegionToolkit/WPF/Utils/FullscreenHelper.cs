/*
 * Reports whether the foreground window fills its whole monitor, as a fullscreen game or video
 * would. It rules out the desktop, the shell and any window of the explorer process. It compares
 * only the window's size with the bounds of the monitor that Screen.FromHandle picks, and it
 * returns false whenever any step fails or throws.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using LenovoLegionToolkit.Lib.Utils;
using Windows.Win32;
using Windows.Win32.Foundation;
using Rectangle = System.Drawing.Rectangle;

namespace LenovoLegionToolkit.WPF.Utils;

public static class FullscreenHelper
{
    public static unsafe bool IsAnyApplicationFullscreen()
    {
        try
        {
            var desktopWindow = PInvoke.GetDesktopWindow();
            var shellWindow = PInvoke.GetShellWindow();
            var foregroundWnd = PInvoke.GetForegroundWindow();

            if (foregroundWnd == HWND.Null)
                return false;
            
            if (foregroundWnd == desktopWindow)
                return false;

            if (foregroundWnd == shellWindow)
                return false;

            if (!PInvoke.GetWindowRect(foregroundWnd, out var winRect))
                return false;

            var screen = Screen.FromHandle(foregroundWnd);
            var displayRect = screen.Bounds;

            // Only size is compared, not position: on a 1920x1080 monitor a rect of 0,0,1920,1080
            // passes, while -8,-8,1928,1088 gives 1936 by 1096 and fails.
            var isScreenSized = (winRect.bottom - winRect.top) == displayRect.Height &&
                                (winRect.right - winRect.left) == displayRect.Width;

            if (!isScreenSized)
                return false;

            uint processId = 0;
            PInvoke.GetWindowThreadProcessId(foregroundWnd, &processId);

            var process = Process.GetProcessById((int)processId);
            var isExplorer = process.ProcessName == "explorer";

            return !isExplorer;
        }
        catch (Exception ex)
        {
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Couldn't check if application is full screen.", ex);
            return false;
        }
    }
}
