using QuaroTia.Lib;
using QuaroTia.Lib.Messaging;
using QuaroTia.Lib.Messaging.Messages;
using QuaroTia.Lib.Services;
using QuaroTia.Lib.Settings;
using QuaroTia.Lib.Utils;

namespace QuaroTia.Tests;

public class LibTests
{
    [Fact]
    public void UpdateCheckerRefusesAnAutomaticCheckRightAfterOne()
    {
        var checker = new UpdateChecker();
        Assert.True(checker.ShouldCheck(false));

        checker.RecordCheck();

        // Right after RecordCheck, only ShouldCheck(true) is still allowed; the automatic case is
        // refused.
        Assert.False(checker.ShouldCheck(false));
        Assert.True(checker.ShouldCheck(true));
    }

    [Fact]
    public void PublishedNotificationReachesItsSubscriber()
    {
        NotificationMessage? received = null;
        MessagingCenter.Subscribe<NotificationMessage>(m => received = m);

        // The values after the message text come back as Args in the same order.
        MessagingCenter.Publish(new NotificationMessage(NotificationType.TrustedZone, "Added", "C:\\tools", false));

        Assert.Equal(NotificationType.TrustedZone, received!.Type);
        Assert.Equal(new object[] { "Added", "C:\\tools", false }, received.Args);
    }

    [Fact]
    public void PopupRulesMatchPopupsButNotMainWindows()
    {
        using var home = new TestHome();
        // TestHome gives a fresh empty folder, so every rule starts from its defaults.
        var rules = new PopupBlockService().Rules.ToDictionary(r => r.Name);

        // A rule needs both the process and the title to match; the main window title of the same
        // process must not match.
        Assert.True(rules["360安全卫士弹窗"].Matches("360Tray", "360热点资讯"));
        Assert.False(rules["360安全卫士弹窗"].Matches("360Tray", "360安全卫士"));
        Assert.False(rules["360安全卫士弹窗"].Matches("KuGou", "360热点资讯"));
        Assert.False(rules["QQ弹窗广告"].Matches("QQ", "新闻编辑部"));
        Assert.True(rules["通用推广弹窗"].Matches("anything", "限时推广弹窗"));
    }

    [Fact]
    public void DisabledPopupRuleStaysOffAfterRestart()
    {
        using var home = new TestHome();
        new PopupBlockService().SetRuleEnabled("迅雷弹窗", false);

        // A second instance stands for a restart and must read the disabled state back, leaving
        // other rules enabled.
        var rules = new PopupBlockService().Rules;

        Assert.False(rules.Single(r => r.Name == "迅雷弹窗").Enabled);
        Assert.True(rules.Single(r => r.Name == "酷狗音乐弹窗").Enabled);
    }

    [Fact]
    public void WindowSizeIsReadBackByANewInstance()
    {
        using var home = new TestHome();
        var settings = new ApplicationSettings();
        Assert.Null(settings.Store.WindowSize);

        // The fractional height checks that non-integer sizes survive the round trip.
        settings.Store.WindowSize = new WindowSize(1280, 720.5);
        settings.SynchronizeStore();

        Assert.Equal(new WindowSize(1280, 720.5), new ApplicationSettings().Store.WindowSize);
    }

    [Fact]
    public void TraceIsWrittenOnlyWhileEnabled()
    {
        using var home = new TestHome();
        // Trace is off by default, so this call must create no log file.
        Log.Instance.Trace($"before {1}");
        Assert.Empty(Directory.GetFiles(Log.Instance.LogPath));

        Log.Instance.IsTraceEnabled = true;
        try
        {
            Log.Instance.Trace($"after {2}", new InvalidOperationException("boom"));
        }
        finally
        {
            // Reset in finally because Log.Instance is shared by every test in the process.
            Log.Instance.IsTraceEnabled = false;
        }

        var text = File.ReadAllText(Assert.Single(Directory.GetFiles(Log.Instance.LogPath)));
        Assert.Contains("after 2", text);
        Assert.Contains("boom", text);
        Assert.DoesNotContain("before", text);
    }
}
