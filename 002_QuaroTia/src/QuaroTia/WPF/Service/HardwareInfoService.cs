/*
 * Builds a one-line, human-readable description of each major hardware component, mostly from WMI
 * queries and, for video memory, from the display adapter class in the registry. GetHardwareInfo
 * calls the eight component readers in turn on the calling thread and packs their text into a
 * HardwareInfoSnapshot. Most readers go through the shared helpers QueryFirst, QueryMany and
 * QueryValues. These swallow WMI failures and substitute the localized unknown text (resource key
 * DiscreteGPUControl_PerformanceState_Unknown) when nothing usable comes back. Byte sizes are
 * shown in GB with one decimal, after dividing by 1024 three times.
 */
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;
using QuaroTia.WPF.Resources;
using Microsoft.VisualBasic.Devices;

namespace QuaroTia.WPF.Service;

public sealed class HardwareInfoService
{
    /// <summary>
    /// Class key under Control\Class whose subkeys ReadGpuMemoryFromRegistry walks, one per adapter
    /// instance.
    /// </summary>
    private const string DisplayAdapterClassGuid = "{4d36e968-e325-11ce-bfc1-08002be10318}";

    /// <summary>
    /// Each field is computed independently, so a failing component only turns its own field into
    /// the unknown text. The queries block the caller until WMI answers.
    /// </summary>
    public HardwareInfoSnapshot GetHardwareInfo() => new(
        CPU: GetCpuInfo(),
        GPU: GetGpuInfo(),
        Memory: GetMemoryInfo(),
        Storage: GetStorageInfo(),
        Display: GetDisplayInfo(),
        Motherboard: GetMotherboardInfo(),
        SoundCard: GetSoundCardInfo(),
        NetworkCard: GetNetworkCardInfo());

    private static string GetCpuInfo()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name, MaxClockSpeed FROM Win32_Processor");
            foreach (ManagementBaseObject item in searcher.Get())
            {
                var name = item["Name"]?.ToString() ?? LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
                // Only the first Win32_Processor row is read. MaxClockSpeed is in MHz, so 3600
                // becomes "(3.6 GHz)", and an unparseable speed leaves just the name.
                if (double.TryParse(item["MaxClockSpeed"]?.ToString(), out var mhz))
                {
                    return $"{name} ({mhz / 1000d:F1} GHz)";
                }

                return name;
            }
        }
        catch
        {
        }

        return LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
    }

    private static string GetGpuInfo()
    {
        // Built before the WMI query so each controller can prefer the registry size; an empty map
        // leaves every adapter on AdapterRAM.
        var memoryByDevice = ReadGpuMemoryFromRegistry();
        var names = new List<string>();
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Name, AdapterRAM, PNPDeviceID FROM Win32_VideoController");
            foreach (ManagementBaseObject item in searcher.Get())
            {
                var name = item["Name"]?.ToString() ?? LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
                long bytes = 0;
                var venDevKey = ExtractVenDev(item["PNPDeviceID"]?.ToString());
                // The registry size wins when the controller's PNPDeviceID yields a ven/dev key
                // present in the map, and AdapterRAM is the fallback. With neither, the name is
                // listed without a size. Two identical cards share one registry entry.
                if (venDevKey != null && memoryByDevice.TryGetValue(venDevKey, out var registryBytes) && registryBytes > 0)
                {
                    bytes = registryBytes;
                }
                if (bytes <= 0 && long.TryParse(item["AdapterRAM"]?.ToString(), out var parsedBytes) && parsedBytes > 0)
                {
                    bytes = parsedBytes;
                }
                // E.g. 8589934592 bytes prints as "(8.0 GB)". Several controllers are joined with
                // "; ".
                names.Add(bytes > 0 ? $"{name} ({bytes / 1024d / 1024d / 1024d:F1} GB)" : name);
            }
        }
        catch
        {
        }

        return names.Count == 0
            ? LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown")
            : string.Join("; ", names);
    }

    /// <summary>
    /// Reads GPU VRAM from the display adapter class registry key. WMI's Win32_VideoController.AdapterRAM
    /// is a 32-bit unsigned property that saturates at ~4 GB. The registry value HardwareInformation.qwMemorySize
    /// is the driver-reported 64-bit memory size.
    /// </summary>
    private static Dictionary<string, long> ReadGpuMemoryFromRegistry()
    {
        // Keys are case-insensitive, although ExtractVenDev already lowercases both sides.
        var results = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        try
        {
            using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Control\Class\" + DisplayAdapterClassGuid);
            if (key == null) return results;

            foreach (var subKeyName in key.GetSubKeyNames())
            {
                using var adapterKey = key.OpenSubKey(subKeyName);
                if (adapterKey == null) continue;

                var venDevKey = ExtractVenDev(adapterKey.GetValue("MatchingDeviceId")?.ToString());
                if (venDevKey == null) continue;

                // Only a value that reads back as a 64-bit integer is accepted; a value stored in
                // another registry type fails the pattern and is ignored. When several subkeys
                // share a ven/dev key, the last one enumerated wins.
                if (adapterKey.GetValue("HardwareInformation.qwMemorySize") is long memSize && memSize > 0)
                {
                    results[venDevKey] = memSize;
                }
            }
        }
        catch
        {
        }

        // An exception such as denied registry access ends the walk but keeps the entries found so
        // far.
        return results;
    }

    /// <summary>
    /// Normalizes a PNP device identifier (e.g. "PCI\VEN_10DE&amp;DEV_2684&amp;SUBSYS_...")
    /// down to just "ven_10de&amp;dev_2684" so it can match the registry's MatchingDeviceId format.
    /// </summary>
    private static string? ExtractVenDev(string? pnpDeviceId)
    {
        if (string.IsNullOrWhiteSpace(pnpDeviceId)) return null;
        // Finds the first ven_XXXX&dev_XXXX pair anywhere in the string, in any case, and
        // lowercases both hex groups, so "VEN_1002&DEV_73BF" and "ven_1002&dev_73bf" give the same
        // key. Null, blank or non-matching input gives null.
        var match = Regex.Match(pnpDeviceId, @"ven_([0-9A-Fa-f]{4})&dev_([0-9A-Fa-f]{4})", RegexOptions.IgnoreCase);
        if (!match.Success) return null;
        return $"ven_{match.Groups[1].Value.ToLowerInvariant()}&dev_{match.Groups[2].Value.ToLowerInvariant()}";
    }

    private static string GetMemoryInfo()
    {
        try
        {
            var computerInfo = new ComputerInfo();
            // ComputerInfo reports bytes, so 17179869184 becomes "16.0 GB".
            var totalGb = computerInfo.TotalPhysicalMemory / 1024d / 1024d / 1024d;
            // Distinct collapses equal module speeds, so four modules at 3200 add a single "(3200
            // MHz)". QueryValues swallows its own errors, so a failed speed query only drops the
            // parentheses; the catch below covers ComputerInfo.
            var speeds = QueryValues(
                "SELECT ConfiguredClockSpeed FROM Win32_PhysicalMemory",
                item => item["ConfiguredClockSpeed"]?.ToString()
            ).Distinct();
            var speedText = speeds.Select(speed => $"{speed} MHz").ToArray();
            return speedText.Length == 0
                ? $"{totalGb:F1} GB"
                : $"{totalGb:F1} GB ({string.Join(", ", speedText)})";
        }
        catch
        {
            return LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
        }
    }

    private static string GetStorageInfo()
    {
        // The WHERE clause keeps only drives WMI reports as fixed hard disk media. A missing,
        // unparseable or zero Size lists the model alone.
        return QueryMany(
            "SELECT Model, Size FROM Win32_DiskDrive WHERE MediaType='Fixed hard disk media'",
            item =>
            {
                var model = item["Model"]?.ToString() ?? LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
                if (!long.TryParse(item["Size"]?.ToString(), out var bytes) || bytes <= 0)
                    return model;
                return $"{model} ({bytes / 1024d / 1024d / 1024d:F1} GB)";
            });
    }

    private static string GetDisplayInfo()
    {
        // Only the first monitor row is used. If the dimensions can't both be parsed, the bare
        // name is returned, and an empty name then makes QueryFirst return the unknown text. Trim
        // drops the trailing space when Name is empty, e.g. "1920 x 1080".
        return QueryFirst(
            "SELECT ScreenHeight, ScreenWidth, Name FROM Win32_DesktopMonitor",
            item =>
            {
                var name = item["Name"]?.ToString() ?? string.Empty;
                if (!int.TryParse(item["ScreenWidth"]?.ToString(), out var width) ||
                    !int.TryParse(item["ScreenHeight"]?.ToString(), out var height))
                    return name;
                return $"{width} x {height} {name}".Trim();
            });
    }

    private static string GetMotherboardInfo()
    {
        return QueryFirst(
            "SELECT Manufacturer, Product FROM Win32_BaseBoard",
            item => $"{item["Manufacturer"]} {item["Product"]}".Trim());
    }

    private static string GetSoundCardInfo()
    {
        return QueryMany(
            "SELECT Name FROM Win32_SoundDevice",
            item => item["Name"]?.ToString());
    }

    private static string GetNetworkCardInfo()
    {
        return QueryMany(
            "SELECT Name FROM Win32_NetworkAdapter WHERE PhysicalAdapter=True",
            item =>
            {
                var name = item["Name"]?.ToString();
                // The Contains checks are case-sensitive and drop any name containing "Microsoft"
                // or "WFP", beyond the PhysicalAdapter filter in the query. A null return makes
                // QueryValues skip the row.
                if (name == null || name.Contains("Microsoft") || name.Contains("WFP"))
                    return null;
                return name;
            });
    }

    /// <summary>
    /// Looks only at the first returned object: an empty or null selection there gives the unknown
    /// text without trying later rows. No rows, or any exception, also give the unknown text.
    /// </summary>
    private static string QueryFirst(string query, Func<ManagementBaseObject, string?> selector)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            foreach (ManagementBaseObject item in searcher.Get())
            {
                var value = selector(item);
                return value is { Length: > 0 }
                    ? value
                    : LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
            }
        }
        catch
        {
        }

        return LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
    }

    private static string QueryMany(string query, Func<ManagementBaseObject, string?> selector)
    {
        var values = QueryValues(query, selector);

        // E.g. two sound devices named A and B give "A; B", and no usable rows give the unknown
        // text.
        return values.Count == 0
            ? LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown")
            : string.Join("; ", values);
    }

    /// <summary>
    /// Null and empty selections are skipped. An exception during the query or the enumeration ends
    /// it silently and returns the values gathered up to that point, so callers see an empty or
    /// partial list rather than an error.
    /// </summary>
    private static List<string> QueryValues(string query, Func<ManagementBaseObject, string?> selector)
    {
        var values = new List<string>();
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            foreach (ManagementBaseObject item in searcher.Get())
            {
                var value = selector(item);
                if (value is { Length: > 0 })
                    values.Add(value);
            }
        }
        catch
        {
        }

        return values;
    }
}

/// <summary>
/// Positional record returned by GetHardwareInfo; each field holds ready-to-show text, either a
/// description or the localized unknown string.
/// </summary>
public sealed record HardwareInfoSnapshot(
    string CPU,
    string GPU,
    string Memory,
    string Storage,
    string Display,
    string Motherboard,
    string SoundCard,
    string NetworkCard);
