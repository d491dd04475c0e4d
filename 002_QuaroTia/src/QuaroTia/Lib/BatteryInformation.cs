namespace QuaroTia.Lib;

/// <summary>
/// The battery's charge in percent (0 when Windows does not know it) and whether it is charging.
/// </summary>
public readonly record struct BatteryInformation(int BatteryPercentage, bool IsCharging);
