// Stand-in for CsWin32's Windows.Win32.UI.HiDpi.MONITOR_DPI_TYPE: which DPI GetDpiForMonitor returns.
namespace Windows.Win32.UI.HiDpi;

public enum MONITOR_DPI_TYPE
{
    MDT_EFFECTIVE_DPI = 0,
}
