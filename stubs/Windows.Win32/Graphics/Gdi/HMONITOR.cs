// Stand-in for CsWin32's Windows.Win32.Graphics.Gdi.HMONITOR: a display monitor handle.
namespace Windows.Win32.Graphics.Gdi;

public readonly struct HMONITOR
{
    public readonly nint Value;

    public HMONITOR(nint value) => Value = value;
}
