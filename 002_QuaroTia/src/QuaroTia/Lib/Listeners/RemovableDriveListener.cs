using System.IO;

namespace QuaroTia.Lib.Listeners;

/// <summary>
/// Polls the drive list and raises DriveArrived for each ready removable drive that was not there
/// at the previous poll. Drives already present at Start are not reported. Name is the root as
/// DriveInfo gives it ("E:\"), Label the volume label (may be empty). The event is raised on a
/// thread-pool thread.
/// </summary>
public sealed class RemovableDriveListener : IDisposable
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(2);

    private readonly object _pollLock = new();
    private HashSet<string>? _present;
    private Timer? _timer;

    public record DriveEntry(string Name, DriveType Type, bool IsReady, string Label);

    public event EventHandler<DriveEntry>? DriveArrived;

    public void Start()
    {
        Update(ReadDrives());
        _timer = new Timer(_ => Poll(), null, Interval, Interval);
    }

    public void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }

    /// <summary>
    /// Takes the current drive list and returns the ready removable drives that were not ready
    /// and removable at the previous call; the first call only records the list. A card put into
    /// a reader whose slot already had a letter counts as new.
    /// </summary>
    public List<DriveEntry> Update(IEnumerable<DriveEntry> drives)
    {
        var present = drives.Where(d => d.Type == DriveType.Removable && d.IsReady).ToList();
        var arrived = _present is null ? [] : present.Where(d => !_present.Contains(d.Name)).ToList();
        _present = present.Select(d => d.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return arrived;
    }

    /// <summary>
    /// A tick that comes while a slow drive still holds the previous poll is skipped.
    /// </summary>
    private void Poll()
    {
        if (!Monitor.TryEnter(_pollLock))
        {
            return;
        }

        try
        {
            List<DriveEntry> arrived;
            try
            {
                arrived = Update(ReadDrives());
            }
            catch (IOException)
            {
                // A drive pulled out while it was being read; the next poll sees the new state.
                return;
            }

            foreach (var drive in arrived)
            {
                DriveArrived?.Invoke(this, drive);
            }
        }
        finally
        {
            Monitor.Exit(_pollLock);
        }
    }

    private static List<DriveEntry> ReadDrives() => DriveInfo.GetDrives()
        .Select(d => new DriveEntry(d.Name, d.DriveType, d.IsReady, d.IsReady ? d.VolumeLabel : string.Empty))
        .ToList();
}
