using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace QuaroTia.Lib.Services;

/// <summary>
/// Windows Security (Microsoft Defender) on this PC: status reads from Defender's WMI classes and
/// the registry, exclusions (the trusted zone) through MSFT_MpPreference, and quarantine and scans
/// through MpCmdRun.exe. Changing exclusions and quarantine needs administrator rights.
/// </summary>
public class WindowsSecurityService
{
    private const string DefenderScope = @"root\Microsoft\Windows\Defender";
    private const string FirewallPolicyKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\";

    private static readonly string MpCmdRunPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Windows Defender", "MpCmdRun.exe");

    public enum SecurityStatus
    {
        Good,
        Warning,
        Error,
        Unknown
    }

    public record SecurityItem(string Name, string StatusText, SecurityStatus Status);

    /// <summary>
    /// QuarantineId is a hash of FilePath, the key MpCmdRun restores by, so it stays the same
    /// across reloads of the list.
    /// </summary>
    public record QuarantinedItem(string ThreatName, string FilePath, ulong QuarantineId);

    public record TrustedItem(string Path);

    public record ScanResult(bool HasThreat);

    public Task<List<SecurityItem>> GetVirusThreatProtectionAsync() => Task.Run(() => new List<SecurityItem>
    {
        Read("病毒防护", () => OnOff((bool)QueryFirst(DefenderScope, "SELECT AntivirusEnabled FROM MSFT_MpComputerStatus")!["AntivirusEnabled"], SecurityStatus.Error)),
        Read("实时保护", () => OnOff((bool)QueryFirst(DefenderScope, "SELECT RealTimeProtectionEnabled FROM MSFT_MpComputerStatus")!["RealTimeProtectionEnabled"], SecurityStatus.Error)),
        Read("病毒库", () => (bool)QueryFirst(DefenderScope, "SELECT DefenderSignaturesOutOfDate FROM MSFT_MpComputerStatus")!["DefenderSignaturesOutOfDate"]
            ? ("已过期", SecurityStatus.Warning)
            : ("最新", SecurityStatus.Good))
    });

    public Task<List<SecurityItem>> GetFirewallProtectionAsync() => Task.Run(() => new List<SecurityItem>
    {
        Read("域网络", () => OnOff(Registry.GetValue(FirewallPolicyKey + "DomainProfile", "EnableFirewall", null) is 1, SecurityStatus.Error)),
        Read("专用网络", () => OnOff(Registry.GetValue(FirewallPolicyKey + "StandardProfile", "EnableFirewall", null) is 1, SecurityStatus.Error)),
        Read("公用网络", () => OnOff(Registry.GetValue(FirewallPolicyKey + "PublicProfile", "EnableFirewall", null) is 1, SecurityStatus.Error))
    });

    public Task<List<SecurityItem>> GetAppBrowserControlAsync() => Task.Run(() => new List<SecurityItem>
    {
        // SmartScreenEnabled holds "Off", "Warn" or "RequireAdmin"; a missing value means the default, on.
        Read("SmartScreen", () => OnOff(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer", "SmartScreenEnabled", null) is not "Off", SecurityStatus.Warning)),
        // PUAProtection: 0 off, 1 block, 2 audit only.
        Read("潜在有害应用阻止", () => OnOff(Convert.ToInt32(QueryFirst(DefenderScope, "SELECT PUAProtection FROM MSFT_MpPreference")!["PUAProtection"]) == 1, SecurityStatus.Warning))
    });

    public Task<List<SecurityItem>> GetDeviceSecurityAsync() => Task.Run(() => new List<SecurityItem>
    {
        Read("安全启动", () => OnOff(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled", null) is 1, SecurityStatus.Warning)),
        // No Win32_Tpm instance means no TPM; reading it needs administrator rights.
        Read("TPM", () => OnOff(QueryFirst(@"root\CIMV2\Security\MicrosoftTpm", "SELECT IsEnabled_InitialValue FROM Win32_Tpm")?["IsEnabled_InitialValue"] is true, SecurityStatus.Warning)),
        Read("内存完整性", () => OnOff(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\DeviceGuard\Scenarios\HypervisorEnforcedCodeIntegrity", "Enabled", null) is 1, SecurityStatus.Warning))
    });

    public Task<List<SecurityItem>> GetPerformanceHealthAsync() => Task.Run(() => new List<SecurityItem>
    {
        Read("Windows 更新", () => OnOff(QueryFirst(@"root\CIMV2", "SELECT StartMode FROM Win32_Service WHERE Name = 'wuauserv'")!["StartMode"] is not "Disabled", SecurityStatus.Warning)),
        // Under a tenth of the system drive free is a warning.
        Read("存储空间", () =>
        {
            var drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory)!);
            return ($"{drive.Name} 剩余 {drive.AvailableFreeSpace / 1024d / 1024 / 1024:F1} GB",
                drive.AvailableFreeSpace * 10 < drive.TotalSize ? SecurityStatus.Warning : SecurityStatus.Good);
        })
    });

    public Task<List<SecurityItem>> GetProtectionHistoryAsync() => Task.Run(() => new List<SecurityItem>
    {
        Read("活动威胁", () =>
        {
            var count = Count(DefenderScope, "SELECT ThreatID FROM MSFT_MpThreat WHERE IsActive = TRUE");
            return count == 0 ? ("无", SecurityStatus.Good) : ($"{count} 个", SecurityStatus.Error);
        }),
        Read("检测记录", () => ($"{Count(DefenderScope, "SELECT DetectionID FROM MSFT_MpThreatDetection")} 条", SecurityStatus.Good))
    });

    public async Task<List<QuarantinedItem>> GetQuarantinedItemsAsync()
    {
        // The listing is parsed whatever the exit code, so an empty quarantine gives an empty list.
        var (_, output) = await RunMpCmdRunAsync("-Restore", "-ListAll").ConfigureAwait(false);
        return ParseQuarantineList(output);
    }

    public async Task<bool> RestoreQuarantinedItemAsync(ulong quarantineId)
    {
        var item = await FindQuarantinedItemAsync(quarantineId).ConfigureAwait(false);
        if (item is null)
        {
            return false;
        }

        var (exitCode, _) = await RunMpCmdRunAsync("-Restore", "-FilePath", item.FilePath).ConfigureAwait(false);
        return exitCode == 0;
    }

    /// <summary>
    /// Defender has no command to delete one quarantined item, so the item is restored into a
    /// temporary folder that is excluded from scanning for the moment, and the folder is deleted.
    /// </summary>
    public async Task<bool> RemoveQuarantinedItemAsync(ulong quarantineId)
    {
        var item = await FindQuarantinedItemAsync(quarantineId).ConfigureAwait(false);
        var folder = Path.Combine(Path.GetTempPath(), $"QuaroTia-{quarantineId:x16}");
        if (item is null || !await AddTrustedItemAsync(folder).ConfigureAwait(false))
        {
            return false;
        }

        try
        {
            Directory.CreateDirectory(folder);
            var (exitCode, _) = await RunMpCmdRunAsync("-Restore", "-FilePath", item.FilePath, "-Path", folder).ConfigureAwait(false);
            return exitCode == 0;
        }
        finally
        {
            try
            {
                Directory.Delete(folder, true);
            }
            finally
            {
                await RemoveTrustedItemAsync(folder).ConfigureAwait(false);
            }
        }
    }

    public Task<List<TrustedItem>> GetTrustedItemsAsync() => Task.Run(() =>
    {
        var paths = QueryFirst(DefenderScope, "SELECT ExclusionPath FROM MSFT_MpPreference")?["ExclusionPath"] as string[] ?? [];
        return paths.Select(p => new TrustedItem(p)).ToList();
    });

    public Task<bool> AddTrustedItemAsync(string path) => ChangeExclusionAsync("Add", path);

    public Task<bool> RemoveTrustedItemAsync(string path) => ChangeExclusionAsync("Remove", path);

    /// <summary>
    /// A custom scan of a file or folder (a drive root like "E:\" included) that only reports:
    /// nothing is quarantined or cleaned.
    /// </summary>
    public async Task<ScanResult> ScanFileAsync(string path)
    {
        var (exitCode, _) = await RunMpCmdRunAsync("-Scan", "-ScanType", "3", "-File", path, "-DisableRemediation").ConfigureAwait(false);
        return ReadScanExitCode(exitCode);
    }

    /// <summary>
    /// Reads "MpCmdRun -Restore -ListAll": a "ThreatName = …" line, then one indented
    /// "file:&lt;path&gt; quarantined at …" line per file. Other resource kinds are skipped.
    /// </summary>
    public static List<QuarantinedItem> ParseQuarantineList(string output)
    {
        var items = new List<QuarantinedItem>();
        string? threatName = null;
        foreach (var line in output.Split('\n'))
        {
            var threat = Regex.Match(line, @"^\s*ThreatName\s*=\s*(.+?)\s*$");
            if (threat.Success)
            {
                threatName = threat.Groups[1].Value;
                continue;
            }

            var file = Regex.Match(line, @"^\s+file:(.+) quarantined at ");
            if (file.Success && threatName is not null)
            {
                var path = file.Groups[1].Value;
                items.Add(new QuarantinedItem(threatName, path, HashPath(path)));
            }
        }

        return items;
    }

    /// <summary>
    /// MpCmdRun ends a scan with 0 when nothing was found and 2 when threats were found; anything
    /// else means the scan did not run.
    /// </summary>
    public static ScanResult ReadScanExitCode(int exitCode) => exitCode switch
    {
        0 => new ScanResult(false),
        2 => new ScanResult(true),
        _ => throw new InvalidOperationException($"MpCmdRun scan failed with exit code 0x{exitCode:X8}.")
    };

    /// <summary>
    /// 64-bit FNV-1a, so the same path gives the same id in every run.
    /// </summary>
    private static ulong HashPath(string path)
    {
        var hash = 14695981039346656037UL;
        foreach (var c in path)
        {
            hash = (hash ^ c) * 1099511628211UL;
        }

        return hash;
    }

    private async Task<QuarantinedItem?> FindQuarantinedItemAsync(ulong quarantineId)
    {
        var items = await GetQuarantinedItemsAsync().ConfigureAwait(false);
        return items.FirstOrDefault(i => i.QuarantineId == quarantineId);
    }

    private static Task<bool> ChangeExclusionAsync(string method, string path) => Task.Run(() =>
    {
        using var preference = new ManagementClass(DefenderScope, "MSFT_MpPreference", null);
        using var parameters = preference.GetMethodParameters(method);
        parameters["ExclusionPath"] = new[] { path };
        using var result = preference.InvokeMethod(method, parameters, null);
        return Convert.ToUInt32(result["ReturnValue"]) == 0;
    });

    private static async Task<(int ExitCode, string Output)> RunMpCmdRunAsync(params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(MpCmdRunPath)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            CreateNoWindow = true
        };
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        using var process = Process.Start(startInfo)!;
        var output = await process.StandardOutput.ReadToEndAsync().ConfigureAwait(false);
        await process.WaitForExitAsync().ConfigureAwait(false);
        return (process.ExitCode, output);
    }

    private static ManagementBaseObject? QueryFirst(string scope, string query)
    {
        using var searcher = new ManagementObjectSearcher(scope, query);
        return searcher.Get().Cast<ManagementBaseObject>().FirstOrDefault();
    }

    private static int Count(string scope, string query)
    {
        using var searcher = new ManagementObjectSearcher(scope, query);
        return searcher.Get().Count;
    }

    private static (string, SecurityStatus) OnOff(bool on, SecurityStatus offStatus) => on ? ("已开启", SecurityStatus.Good) : ("已关闭", offStatus);

    /// <summary>
    /// A value Windows does not give (missing class, no rights) shows as Unknown instead of
    /// failing the whole category.
    /// </summary>
    private static SecurityItem Read(string name, Func<(string Text, SecurityStatus Status)> read)
    {
        try
        {
            var (text, status) = read();
            return new SecurityItem(name, text, status);
        }
        catch (Exception)
        {
            return new SecurityItem(name, "无法读取", SecurityStatus.Unknown);
        }
    }
}
