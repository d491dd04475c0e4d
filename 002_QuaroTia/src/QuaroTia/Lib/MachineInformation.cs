namespace QuaroTia.Lib;

/// <summary>
/// The PC's model name and serial number.
/// </summary>
public record MachineInformation(string Name, string SerialNumber);
