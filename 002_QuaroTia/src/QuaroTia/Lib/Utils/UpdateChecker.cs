namespace QuaroTia.Lib.Utils;

/// <summary>
/// Throttles update checks and keeps the update the last check found, for the update window.
/// Automatic checks are off when the app is started with --disable-update-checker.
/// </summary>
public class UpdateChecker
{
    private static readonly TimeSpan MinimumInterval = TimeSpan.FromHours(1);

    private DateTime? _lastCheck;

    public bool Disable { get; } = Environment.GetCommandLineArgs().Contains("--disable-update-checker");

    /// <summary>
    /// The update found by the last check, or null when there is none.
    /// </summary>
    public AvailableUpdate? Update { get; private set; }

    /// <summary>
    /// A forced check always passes; an automatic one only when updates are not disabled and the last
    /// recorded check is at least an hour old.
    /// </summary>
    public bool ShouldCheck(bool force)
    {
        if (force)
            return true;
        if (Disable)
            return false;
        return _lastCheck is null || DateTime.UtcNow - _lastCheck.Value >= MinimumInterval;
    }

    public void RecordCheck() => _lastCheck = DateTime.UtcNow;

    public Task ClearUpdatesAsync()
    {
        Update = null;
        return Task.CompletedTask;
    }

    public Task SetUpdateFromApiAsync(Version version, string versionNumber, string description, string url, bool isForced)
    {
        Update = new AvailableUpdate(version, versionNumber, description, url, isForced);
        return Task.CompletedTask;
    }
}

/// <summary>
/// A newer version offered by the update API; IsForced means it must be installed.
/// </summary>
public record AvailableUpdate(Version Version, string VersionNumber, string Description, string Url, bool IsForced);
