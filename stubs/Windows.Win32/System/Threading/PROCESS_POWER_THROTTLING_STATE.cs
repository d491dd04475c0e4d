// Stand-in for CsWin32's Windows.Win32.System.Threading.PROCESS_POWER_THROTTLING_STATE: the power-throttling request.
namespace Windows.Win32.System.Threading;

public struct PROCESS_POWER_THROTTLING_STATE
{
    public uint Version;
    public uint ControlMask;
    public uint StateMask;
}
