using System.Diagnostics;
using System.Text;
using QuaroTia.Lib.Settings;
using QuaroTia.Lib.Utils;

namespace QuaroTia.Lib.Services;

/// <summary>
/// Closes the advertising popups of common software. While running, it looks at the visible top-level
/// windows every second and sends WM_CLOSE to those an enabled rule matches; each window is counted once
/// while it stays open. The rules' on/off state is kept in PopupBlockSettings.
/// </summary>
public class PopupBlockService
{
    /// <summary>
    /// Title words of news, recommendation and advertising popups.
    /// </summary>
    private static readonly string[] PromoKeywords = ["资讯", "热点", "推荐", "广告", "推广", "弹窗", "新闻"];

    private readonly PopupBlockSettings _settings = new();
    private readonly List<PopupRule> _rules =
    [
        new("360安全卫士弹窗", ["360tray", "360Safe"], PromoKeywords),
        new("腾讯电脑管家弹窗", ["QQPCTray", "QQPCMgr"], PromoKeywords),
        new("WPS广告弹窗", ["wpscenter", "wpsnotify"], PromoKeywords),
        new("搜狗输入法弹窗", ["SogouCloud", "SohuNews"], PromoKeywords),
        new("2345软件弹窗", ["2345SafeTray", "2345PicViewer"], PromoKeywords),
        new("驱动精灵弹窗", ["DriverGenius"], PromoKeywords),
        new("鲁大师弹窗", ["ComputerZTray", "ComputerZ_CN"], PromoKeywords),
        new("金山毒霸弹窗", ["kxetray", "kxescore"], PromoKeywords),
        new("Flash助手弹窗", ["FlashHelperService", "FlashCenter"], PromoKeywords),
        new("迅雷弹窗", ["Thunder"], PromoKeywords),
        new("酷狗音乐弹窗", ["KuGou"], PromoKeywords),
        new("酷我音乐弹窗", ["KwMusic"], PromoKeywords),
        // QQ's chat windows carry contact names, so only its known news popups are matched.
        new("QQ弹窗广告", ["QQ"], ["腾讯网迷你版", "腾讯新闻", "QQ看点"]),
        new("爱奇艺弹窗", ["QyClient", "QyPlayer"], PromoKeywords),
        new("暴风影音弹窗", ["StormPlayer"], PromoKeywords),
        new("通用推广弹窗", [], ["弹窗广告", "广告弹窗", "推广弹窗"]),
    ];

    private HashSet<IntPtr> _closedWindows = [];
    private CancellationTokenSource? _cts;
    private Task? _watcher;

    public PopupBlockService()
    {
        foreach (var rule in _rules)
        {
            if (_settings.Store.RuleEnabled.TryGetValue(rule.Name, out var enabled))
                rule.Enabled = enabled;
        }
    }

    /// <summary>
    /// Raised from the watcher's thread after windows were closed, and on ResetCount.
    /// </summary>
    public event EventHandler? BlockCountChanged;

    public IReadOnlyList<PopupRule> Rules => _rules;

    public int TotalBlockedCount { get; private set; }

    public bool IsRunning => _watcher is not null;

    public void SetRuleEnabled(string name, bool enabled)
    {
        _rules.First(r => r.Name == name).Enabled = enabled;
        _settings.Store.RuleEnabled[name] = enabled;
        _settings.SynchronizeStore();
    }

    public void ResetCount()
    {
        TotalBlockedCount = 0;
        BlockCountChanged?.Invoke(this, EventArgs.Empty);
    }

    public Task StartAsync()
    {
        if (_watcher is not null)
            return Task.CompletedTask;

        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        _watcher = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                CloseMatchingWindows();
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(1), token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        });
        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        if (_watcher is null || _cts is null)
            return;

        _cts.Cancel();
        await _watcher;
        _cts.Dispose();
        _cts = null;
        _watcher = null;
    }

    private void CloseMatchingWindows()
    {
        var ownProcessId = (uint)Environment.ProcessId;
        var processNames = new Dictionary<uint, string>();
        var matched = new HashSet<IntPtr>();
        var title = new StringBuilder(256);

        NativeMethods.EnumWindows((hWnd, _) =>
        {
            if (!NativeMethods.IsWindowVisible(hWnd))
                return true;

            NativeMethods.GetWindowThreadProcessId(hWnd, out var processId);
            if (processId == ownProcessId)
                return true;

            if (!processNames.TryGetValue(processId, out var processName))
                processNames[processId] = processName = GetProcessName(processId);

            title.Clear();
            NativeMethods.GetWindowText(hWnd, title, title.Capacity);
            if (_rules.Any(r => r.Enabled && r.Matches(processName, title.ToString())))
            {
                NativeMethods.PostMessage(hWnd, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                matched.Add(hWnd);
            }
            return true;
        }, IntPtr.Zero);

        // A window that ignores WM_CLOSE is matched again every second, but counted only the first time.
        var blocked = matched.Count(h => !_closedWindows.Contains(h));
        _closedWindows = matched;
        if (blocked == 0)
            return;

        TotalBlockedCount += blocked;
        BlockCountChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A process that has already exited gives an empty name.
    /// </summary>
    private static string GetProcessName(uint processId)
    {
        try
        {
            using var process = Process.GetProcessById((int)processId);
            return process.ProcessName;
        }
        catch (ArgumentException)
        {
            return "";
        }
        catch (InvalidOperationException)
        {
            return "";
        }
    }
}
