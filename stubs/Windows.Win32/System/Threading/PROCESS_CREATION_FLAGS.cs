// Stand-in for CsWin32's Windows.Win32.System.Threading.PROCESS_CREATION_FLAGS: the priority classes QuaroTia sets.
namespace Windows.Win32.System.Threading;

public enum PROCESS_CREATION_FLAGS : uint
{
    NORMAL_PRIORITY_CLASS = 0x00000020,
    IDLE_PRIORITY_CLASS = 0x00000040,
}
