using System.Globalization;
using System.IO;

namespace QuaroTia.Lib.Utils;

/// <summary>
/// Appends trace lines to a daily file in the log folder. Nothing is written while IsTraceEnabled is off;
/// the app turns it on at start when it is given the --trace flag.
/// </summary>
public class Log
{
    private readonly object _lock = new();

    public static Log Instance { get; } = new();

    public bool IsTraceEnabled { get; set; }

    /// <summary>
    /// The log folder, made on first use.
    /// </summary>
    public string LogPath
    {
        get
        {
            var path = Path.Combine(Folders.AppData, "log");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public void Trace(FormattableString message, Exception? ex = null)
    {
        if (!IsTraceEnabled)
            return;

        var now = DateTime.Now;
        var line = $"[{now:yyyy-MM-dd HH:mm:ss.fff}] {message.ToString(CultureInfo.InvariantCulture)}";
        if (ex is not null)
            line += Environment.NewLine + ex;

        lock (_lock)
            File.AppendAllText(Path.Combine(LogPath, $"log_{now:yyyy-MM-dd}.txt"), line + Environment.NewLine);
    }
}
