using QuaroTia.WPF.Service;

namespace QuaroTia.Tests;

public class SettingsTests
{
    [Fact]
    public void UserSettingsAreReadBackByANewInstance()
    {
        using var home = new TestHome();
        var settings = new UserSettings();
        settings.Store.IsLoggedIn = true;
        settings.Store.Phone = "13800000000";
        // The new instance sees only what SynchronizeStore wrote.
        settings.SynchronizeStore();

        var again = new UserSettings();

        Assert.True(again.Store.IsLoggedIn);
        Assert.Equal("13800000000", again.Store.Phone);
    }

    [Fact]
    public void MissingOrBrokenFileGivesTheDefaultStore()
    {
        using var home = new TestHome();
        Assert.False(new UserSettings().Store.IsLoggedIn);

        // Broken JSON must give the default store rather than throw; Phone then defaults to empty.
        File.WriteAllText(Path.Combine(QuaroTia.Lib.Utils.Folders.AppData, "user.json"), "{ not json");

        Assert.Equal(string.Empty, new UserSettings().Store.Phone);
    }
}
