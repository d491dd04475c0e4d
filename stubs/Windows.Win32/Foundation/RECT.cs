// Stand-in for CsWin32's Windows.Win32.Foundation.RECT: a rectangle in device pixels.
namespace Windows.Win32.Foundation;

public struct RECT
{
    public int left;
    public int top;
    public int right;
    public int bottom;

    public readonly int X => left;

    public readonly int Y => top;

    public readonly int Width => right - left;

    public readonly int Height => bottom - top;
}
