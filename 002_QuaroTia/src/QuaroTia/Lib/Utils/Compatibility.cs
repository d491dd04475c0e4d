using System.Management;

namespace QuaroTia.Lib.Utils;

public static class Compatibility
{
    /// <summary>
    /// The model name is the product version (the marketing name on most laptops) or, when that is blank,
    /// the system model; the serial number is the BIOS's.
    /// </summary>
    public static Task<MachineInformation> GetMachineInformationAsync() => Task.Run(() =>
    {
        var name = Query("SELECT Version FROM Win32_ComputerSystemProduct", "Version");
        if (string.IsNullOrWhiteSpace(name))
            name = Query("SELECT Model FROM Win32_ComputerSystem", "Model");
        var serialNumber = Query("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber");
        return new MachineInformation(name.Trim(), serialNumber.Trim());
    });

    private static string Query(string wql, string property)
    {
        using var searcher = new ManagementObjectSearcher(wql);
        foreach (ManagementObject item in searcher.Get())
            return item[property] as string ?? "";
        return "";
    }
}
