using System.IO;

namespace QuaroTia.Lib.Utils;

public static class Folders
{
    /// <summary>
    /// %LOCALAPPDATA%\QuaroTia: settings, logs and caches; the uninstaller removes it.
    /// </summary>
    public static string AppData
    {
        get
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuaroTia");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
