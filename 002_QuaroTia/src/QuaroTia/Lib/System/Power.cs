/*
 * Queries the Win32 power status on a pool thread; any AC line byte other than 0 or 1 yields
 * Unknown.
 */
using QuaroTia.Lib.Utils;

namespace QuaroTia.Lib.System;

public static class Power
{
    public static Task<PowerAdapterStatus> IsPowerAdapterConnectedAsync() => Task.Run(() =>
    {
        NativeMethods.GetSystemPowerStatus(out var status);
        return status.ACLineStatus switch
        {
            0 => PowerAdapterStatus.Disconnected,
            1 => PowerAdapterStatus.Connected,
            _ => PowerAdapterStatus.Unknown,
        };
    });
}
