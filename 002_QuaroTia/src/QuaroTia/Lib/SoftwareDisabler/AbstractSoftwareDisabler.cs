using System.Diagnostics;
using System.Management;

namespace QuaroTia.Lib.SoftwareDisabler;

/// <summary>
/// Finds a vendor program that conflicts with this app: a process or a service whose name or display name,
/// with spaces dropped, contains one of the keywords (case ignored).
/// </summary>
public abstract class AbstractSoftwareDisabler
{
    protected abstract string[] Keywords { get; }

    public event EventHandler<SoftwareStatusEventArgs>? OnRefreshed;

    public Task<SoftwareStatus> GetStatusAsync() => Task.Run(() =>
    {
        var status = GetStatus();
        OnRefreshed?.Invoke(this, new SoftwareStatusEventArgs(status));
        return status;
    });

    private SoftwareStatus GetStatus()
    {
        if (Process.GetProcesses().Any(p => IsMatch(p.ProcessName)))
            return SoftwareStatus.Enabled;

        var found = false;
        using var searcher = new ManagementObjectSearcher("SELECT Name, DisplayName, State FROM Win32_Service");
        foreach (ManagementObject service in searcher.Get())
        {
            if (!IsMatch(service["Name"] as string) && !IsMatch(service["DisplayName"] as string))
                continue;
            if (service["State"] as string == "Running")
                return SoftwareStatus.Enabled;
            found = true;
        }

        return found ? SoftwareStatus.Disabled : SoftwareStatus.NotFound;
    }

    private bool IsMatch(string? name)
    {
        var plain = name?.Replace(" ", "") ?? "";
        return Keywords.Any(k => plain.Contains(k, StringComparison.OrdinalIgnoreCase));
    }
}
