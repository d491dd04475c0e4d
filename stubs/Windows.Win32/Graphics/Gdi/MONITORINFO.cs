// Stand-in for CsWin32's Windows.Win32.Graphics.Gdi.MONITORINFO: what GetMonitorInfo fills in.
using Windows.Win32.Foundation;

namespace Windows.Win32.Graphics.Gdi;

public struct MONITORINFO
{
    public uint cbSize;
    public RECT rcMonitor;
    public RECT rcWork;
    public uint dwFlags;
}
