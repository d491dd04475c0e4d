// Stand-in for CsWin32's Windows.Win32.Foundation.HRESULT: a COM result code.
namespace Windows.Win32.Foundation;

public readonly struct HRESULT
{
    public readonly int Value;

    public HRESULT(int value) => Value = value;

    public bool Failed => Value < 0;
}
