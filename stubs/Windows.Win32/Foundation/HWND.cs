// Stand-in for CsWin32's Windows.Win32.Foundation.HWND: a window handle.
namespace Windows.Win32.Foundation;

public readonly struct HWND
{
    public readonly nint Value;

    public HWND(nint value) => Value = value;

    public static explicit operator HWND(nint value) => new(value);
}
