// Stand-in for CsWin32's Windows.Win32.System.Threading.PROCESS_INFORMATION_CLASS: the SetProcessInformation class QuaroTia uses.
namespace Windows.Win32.System.Threading;

public enum PROCESS_INFORMATION_CLASS
{
    ProcessPowerThrottling = 4,
}
