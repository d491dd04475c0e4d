/*
 * Carries the status GetStatusAsync just read to the disabler's OnRefreshed handlers.
 */
namespace QuaroTia.Lib.SoftwareDisabler;

public class SoftwareStatusEventArgs : EventArgs
{
    public SoftwareStatusEventArgs(SoftwareStatus status)
    {
        Status = status;
    }

    public SoftwareStatus Status { get; }
}
