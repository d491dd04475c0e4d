namespace QuaroTia.Tests;

/// <summary>
/// Points HOME (and with it every special folder on Linux) at a fresh temporary folder for one test,
/// with the folders that Documents, AppData and LocalAppData map to.
/// </summary>
public sealed class TestHome : IDisposable
{
    private readonly string? _oldHome = Environment.GetEnvironmentVariable("HOME");
    private readonly string?[] _oldXdg = [Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), Environment.GetEnvironmentVariable("XDG_DATA_HOME")];

    public string Path { get; } = Directory.CreateTempSubdirectory("quarotia-home").FullName;

    public TestHome()
    {
        Environment.SetEnvironmentVariable("HOME", Path);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        MakeFolder("Documents");
        MakeFolder(".config");
        MakeFolder(".local", "share");
    }

    public string MakeFolder(params string[] parts)
    {
        var folder = System.IO.Path.Combine([Path, .. parts]);
        Directory.CreateDirectory(folder);
        return folder;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldXdg[0]);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldXdg[1]);
        Directory.Delete(Path, true);
    }
}
