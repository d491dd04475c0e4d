/*
 * Keeps a static list of monitor work areas in device-independent units (96 per inch), each with
 * that monitor's effective DPI and primary flag. UpdateScreenInfos clears Screens and lets Win32
 * call MonitorEnumProc once per monitor, which appends a ScreenInfo. Screens and PrimaryScreen
 * stay empty or stale until it has been called.
 */
using System.Runtime.InteropServices;
using System.Windows;
using Windows.Win32;
using Windows.Win32.Graphics.Gdi;
using Windows.Win32.UI.HiDpi;

namespace QuaroTia.WPF.Utils;

public static class ScreenHelper
{
    private delegate bool EnumDisplayMonitorsDelegate(HMONITOR hMonitor, nint hdcMonitor, ref Rect lprcMonitor, nint dwData);

    [DllImport("user32.dll")]
    private static extern bool EnumDisplayMonitors(nint hdc, nint lprcClip, EnumDisplayMonitorsDelegate lpfnEnum, nint dwData);


    // 获取所有显示器信息
    public static List<ScreenInfo> Screens { get; } = new();

    // 获取主屏幕
    public static ScreenInfo? PrimaryScreen => Screens.FirstOrDefault(s => s.IsPrimary);

    // 更新屏幕信息
    public static void UpdateScreenInfos()
    {
        Screens.Clear();
        // The enumeration is synchronous, so the list is complete on return; null device context
        // and clip rectangle cover every monitor.
        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumProc, IntPtr.Zero);
    }

    // 枚举显示器回调
    private static bool MonitorEnumProc(HMONITOR hMonitor, nint hdcMonitor, ref Rect lprcMonitor, nint dwData)
    {
        var mi = new MONITORINFO();
        // GetMonitorInfo requires cbSize set to the structure size before the call.
        mi.cbSize = (uint)Marshal.SizeOf(mi);

        // Returning true skips a monitor whose info or DPI can't be read while still enumerating
        // the rest.
        if (!PInvoke.GetMonitorInfo(hMonitor, ref mi))
            return true;

        if (PInvoke.GetDpiForMonitor(hMonitor, MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, out var dpiX, out var dpiY).Failed)
            return true;

        // rcWork is the work area, which leaves out the taskbar and docked bars, not the full
        // monitor bounds.
        var screenRect = mi.rcWork;
        // At 144 DPI the factor is 96/144 ≈ 0.667, so a 2880-pixel-wide work area becomes 1920
        // units; its position is scaled the same way, so the whole rectangle is in those units.
        var scaleX = 96.0 / dpiX;
        var scaleY = 96.0 / dpiY;

        Screens.Add(new ScreenInfo(
            new Rect(
                screenRect.X * scaleX,
                screenRect.Y * scaleY,
                screenRect.Width * scaleX,
                screenRect.Height * scaleY
            ),
            dpiX,
            dpiY,
            (mi.dwFlags & 1) != 0)); // MONITORINFOF_PRIMARY = 1

        return true;
    }
}
