// Stand-in for CsWin32's Windows.Win32.UI.WindowsAndMessaging.SET_WINDOW_POS_FLAGS: SetWindowPos flags.
namespace Windows.Win32.UI.WindowsAndMessaging;

[Flags]
public enum SET_WINDOW_POS_FLAGS : uint
{
    SWP_NOSIZE = 0x0001,
    SWP_NOACTIVATE = 0x0010,
}
