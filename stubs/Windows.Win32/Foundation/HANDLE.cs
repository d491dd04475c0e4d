// Stand-in for CsWin32's Windows.Win32.Foundation.HANDLE: a kernel object handle.
namespace Windows.Win32.Foundation;

public readonly struct HANDLE
{
    public readonly nint Value;

    public HANDLE(nint value) => Value = value;

    public static explicit operator HANDLE(nint value) => new(value);
}
