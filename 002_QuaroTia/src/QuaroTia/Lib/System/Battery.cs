using QuaroTia.Lib.Utils;

namespace QuaroTia.Lib.System;

public static class Battery
{
    private const byte Unknown = 255;
    private const byte ChargingFlag = 8;

    private static DateTime? _onBatterySince;

    public static BatteryInformation GetBatteryInformation()
    {
        NativeMethods.GetSystemPowerStatus(out var status);
        var percentage = status.BatteryLifePercent == Unknown ? 0 : status.BatteryLifePercent;
        var isCharging = status.BatteryFlag != Unknown && (status.BatteryFlag & ChargingFlag) != 0;
        return new BatteryInformation(percentage, isCharging);
    }

    /// <summary>
    /// When the PC went on battery, as first seen by a call while it is on battery; null while it is on
    /// mains power.
    /// </summary>
    public static DateTime? GetOnBatterySince()
    {
        NativeMethods.GetSystemPowerStatus(out var status);
        if (status.ACLineStatus != 0)
            return _onBatterySince = null;
        return _onBatterySince ??= DateTime.Now;
    }
}
