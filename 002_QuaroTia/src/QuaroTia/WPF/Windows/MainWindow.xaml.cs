/*
 * Main application window: it hosts page navigation, a right-side drawer, the bottom-bar
 * indicators, tray and efficiency-mode handling, and the update checks. Services are taken from
 * the IoC container when the window is constructed. A DeviceStatusPage passed to
 * RegisterDeviceStatusPage raises request events, and these open drawers through
 * OpenDrawer(DrawerType). Popup-block and right-click drawers get their data from collections that
 * are refilled before each drawer is built. Update checks can start from the 15-minute timer, from
 * the window becoming visible, or from a manual call, and all of them pass through
 * CheckForUpdatesAsync, which guards against overlap before calling the API. Setting changes are
 * written to the store and persisted with SynchronizeStore at once.
 */
using Autofac;
using Humanizer;
using QuaroTia.Lib;
using QuaroTia.Lib.Listeners;
using QuaroTia.Lib.Messaging;
using QuaroTia.Lib.Messaging.Messages;
using QuaroTia.Lib.Settings;
using QuaroTia.Lib.SoftwareDisabler;
using QuaroTia.Lib.Utils;
using QuaroTia.WPF.Configuration;
using QuaroTia.WPF.Controls.Drawers;
using QuaroTia.WPF.Extensions;
using QuaroTia.WPF.Pages;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Service;
using QuaroTia.WPF.Utils;
using QuaroTia.WPF.Windows.Dashboard;
using QuaroTia.WPF.Windows.Utils;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Windows.Win32;
using Windows.Win32.System.Threading;
using Wpf.Ui.Controls;
using Navigation = Wpf.Ui.Controls.Navigation;
using Process = System.Diagnostics.Process;

namespace QuaroTia.WPF.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Each service is resolved by a field initializer, so it exists before InitializeComponent
        /// runs and can be used by any handler wired in the constructor.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings = IoCContainer.Resolve<ApplicationSettings>();
        private readonly SpecialKeyListener _specialKeyListener = IoCContainer.Resolve<SpecialKeyListener>();
        private readonly VantageDisabler _vantageDisabler = IoCContainer.Resolve<VantageDisabler>();
        private readonly LegionZoneDisabler _legionZoneDisabler = IoCContainer.Resolve<LegionZoneDisabler>();
        private readonly FnKeysDisabler _fnKeysDisabler = IoCContainer.Resolve<FnKeysDisabler>();
        private readonly UpdateChecker _updateChecker = IoCContainer.Resolve<UpdateChecker>();
        private readonly UserSettings _userSettings = IoCContainer.Resolve<UserSettings>();
        private readonly InfoService _infoService = IoCContainer.Resolve<InfoService>();
        private readonly Lib.Services.PopupBlockService _popupBlockService = IoCContainer.Resolve<Lib.Services.PopupBlockService>();
        /// <summary>
        /// The same collection instance is handed to every PopupBlockDrawer and refilled in place
        /// by RefreshPopupBlockRules, so a drawer bound to it sees the rebuilt rows.
        /// </summary>
        private readonly ObservableCollection<PopupRuleViewModel> _popupBlockRules = new();
        /// <summary>
        /// Refilled in place by RefreshRightClickItems and passed to each
        /// RightClickManagementDrawer, the same way as the popup rules above.
        /// </summary>
        private readonly ObservableCollection<RightClickItem> _rightClickItems = new();

        /// <summary>
        /// Created in MainWindow_Loaded and disposed in MainWindow_Closed; it is null before the
        /// first load and after close.
        /// </summary>
        private TrayHelper? _trayHelper;
        /// <summary>
        /// Created on first show and reused across hide and show; only MainWindow_Closed closes it
        /// and drops the reference.
        /// </summary>
        private AccelerationBallWindow? _accelerationBall;
        /// <summary>
        /// A non-null value also serves as the guard in StartAutomaticUpdateChecks, so at most one
        /// timer is created.
        /// </summary>
        private DispatcherTimer? _automaticUpdateCheckTimer;
        /// <summary>
        /// Set for the length of one check, so a timer tick, a visibility change or a manual call
        /// that arrives meanwhile returns at once instead of starting a second API request.
        /// </summary>
        private bool _isCheckingForUpdates;
        /// <summary>
        /// Set after the update window has been shown. While it is set, automatic checks keep the
        /// indicator hidden. A manual check clears it.
        /// </summary>
        private bool _isUpdateIndicatorDismissed;
        /// <summary>
        /// The toggle callback reads this field after its await, so it updates whichever popup
        /// drawer was created last, even if a refresh replaced the original one.
        /// </summary>
        private PopupBlockDrawer? _currentPopupBlockDrawer;
        /// <summary>
        /// The page whose drawer-request events are currently wired to this window;
        /// RegisterDeviceStatusPage swaps the subscriptions when a new page arrives.
        /// </summary>
        private DeviceStatusPage? _currentDeviceStatusPage;
        /// <summary>
        /// A pending request to open startup management. Whichever of NavigateToStartupManagement
        /// or RegisterDeviceStatusPage finds the page ready first uses it and clears it.
        /// </summary>
        private bool _showStartupManagementWhenReady;
        /// <summary>
        /// The list from the last OnStartupInfoRequested. It starts empty, so a startup drawer
        /// opened before any request shows no items.
        /// </summary>
        private IReadOnlyList<DeviceStatusPage.StartupItem> _startupItems = [];

        public static EditionConfig Edition => EditionConfig.Current;

        /// <summary>
        /// Disables the conflicting software warning.
        /// </summary>
        public bool DisableConflictingSoftwareWarning { get; set; }

        public bool TrayTooltipEnabled { get; init; } = true;

        public Snackbar Snackbar => _snackbar;

        /// <summary>
        /// When true, MainWindow_Closing lets the close go through even while MinimizeToTray is on.
        /// </summary>
        public bool SuppressClosingEventHandler { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            // The device info indicator is shown only when the edition is not the overseas one.
            _deviceInfoIndicator.Visibility = Edition.IsOverseas ? Visibility.Collapsed : Visibility.Visible;

            // Handlers are attached before the window is shown. SourceInitialized, which fires
            // when the native window is created, therefore runs RestoreSize before the first
            // layout.
            Closing += MainWindow_Closing;
            Closed += MainWindow_Closed;
            IsVisibleChanged += MainWindow_IsVisibleChanged;
            Loaded += MainWindow_Loaded;
            SourceInitialized += MainWindow_SourceInitialized;
            StateChanged += MainWindow_StateChanged;

            // The title from XAML gets a trace marker appended when trace logging is on, and Title
            // mirrors it so the taskbar shows the same text.
            _title.Text ??= "";
            if (Log.Instance.IsTraceEnabled) _title.Text += " [LOGGING ENABLED]";
            Title = _title.Text;
        }

        #region Drawer Support

        /// <summary>
        /// 打开指定类型的侧边抽屉
        /// </summary>
        /// <param name="type">抽屉类型</param>
        public void OpenDrawer(DrawerType type)
        {
            // Each call builds a new drawer instance. Popup-block and right-click drawers refresh
            // their collections first, the startup drawer uses the last stored _startupItems, and
            // an undefined enum value throws.
            IDrawerContent drawer = type switch
            {
                DrawerType.HardwareInfo => new HardwareInfoDrawer(),
                DrawerType.PopupBlock => CreatePopupBlockDrawer(),
                DrawerType.RightClickManagement => CreateRightClickDrawer(),
                DrawerType.StartupManagement => new StartupManagementDrawer(_startupItems),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
            };
            OpenDrawer(drawer);
        }

        /// <summary>
        /// 打开自定义内容的抽屉
        /// </summary>
        /// <param name="drawer">抽屉内容控件，必须实现 <see cref="IDrawerContent"/></param>
        public void OpenDrawer(IDrawerContent drawer)
        {
            // The replaced drawer is unhooked so it can no longer close the host, and repeated
            // opens do not stack handlers. If the host is already open, the new content is swapped
            // in while it stays open.
            if (_drawerContent.Content is IDrawerContent oldDrawer)
                oldDrawer.CloseRequested -= Drawer_CloseRequested;
            drawer.CloseRequested += Drawer_CloseRequested;
            _drawerContent.Content = drawer;
            _drawerHost.IsRightDrawerOpen = true;
        }

        /// <summary>
        /// Refresh and reset do not update the existing drawer. They call
        /// OpenDrawer(DrawerType.PopupBlock) again, which refills the rules, recomputes the
        /// blocked-count text and swaps in a new drawer.
        /// </summary>
        private PopupBlockDrawer CreatePopupBlockDrawer()
        {
            var blockedText = RefreshPopupBlockRules();
            _currentPopupBlockDrawer = new PopupBlockDrawer(
                _popupBlockRules,
                blockedText,
                _popupBlockService.IsRunning,
                toggleService: async () =>
                {
                    // The service is stopped when running and started otherwise. Its running state
                    // is read again after the await, so the drawer shows the real result.
                    if (_popupBlockService.IsRunning)
                        await _popupBlockService.StopAsync();
                    else
                        await _popupBlockService.StartAsync();
                    _currentPopupBlockDrawer?.UpdateServiceStatus(_popupBlockService.IsRunning);
                },
                refresh: () =>
                {
                    OpenDrawer(DrawerType.PopupBlock);
                },
                reset: () =>
                {
                    // The counter is cleared before the drawer is rebuilt, so the new total text
                    // shows the reset count.
                    _popupBlockService.ResetCount();
                    OpenDrawer(DrawerType.PopupBlock);
                });
            return _currentPopupBlockDrawer;
        }

        private RightClickManagementDrawer CreateRightClickDrawer()
        {
            // The count text is computed after the collection is refilled, so the totals match the
            // rows the drawer binds to.
            var enabledCountText = RefreshRightClickItems();
            return new RightClickManagementDrawer(
                _rightClickItems,
                enabledCountText,
                refresh: () =>
                {
                    OpenDrawer(DrawerType.RightClickManagement);
                });
        }

        /// <summary>
        /// 关闭当前已打开的侧边抽屉
        /// </summary>
        public void CloseDrawer()
        {
            // Only the host is closed. The content and its CloseRequested subscription stay until
            // the next OpenDrawer replaces them.
            _drawerHost.IsRightDrawerOpen = false;
        }

        private void Drawer_CloseRequested(object sender, EventArgs e)
        {
            CloseDrawer();
        }

        #endregion

        /// <summary>
        /// Fills the title bar and the indicators, starts the update checks and the tray icon,
        /// shows the acceleration ball when it was left on, and opens the dashboard.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _openLogIndicator.Visibility = Log.Instance.IsTraceEnabled ? Visibility.Visible : Visibility.Collapsed;
            UpdateUserInfoIndicator();
            UpdateIndicators();
            StartAutomaticUpdateChecks();
            // The tray helper gets this window and is created only after the window has loaded.
            _trayHelper = new TrayHelper(this);

            if (_applicationSettings.Store.AccelerationBallEnabled)
                ShowAccelerationBall();

            // "deviceStatus" is the same tag that NavigateToStartupManagement navigates to.
            _navigationStore.Navigate("deviceStatus");
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The stored size is applied as soon as the native window exists, before the window is
            // first laid out.
            RestoreSize();
        }

        /// <summary>
        /// SaveSize runs before the suppression check, so the size is stored on a real close as
        /// well. While MinimizeToTray is on and SuppressClosingEventHandler is not set, the close
        /// is cancelled and the window goes to the tray; otherwise the window closes.
        /// </summary>
        private async void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            SaveSize();

            if (SuppressClosingEventHandler || !_applicationSettings.Store.MinimizeToTray)
                return;

            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Closing to tray...");

            // SendToTray checks MinimizeToTray again, and that check passes here because the guard
            // above returned when it was off.
            SendToTray();
            // No await comes before this line in the async handler, so Cancel is set while the
            // Closing event is still being raised; after an await it would take effect too late.
            e.Cancel = true;
        }

        private void MainWindow_Closed(object? sender, EventArgs args)
        {
            // The timer is stopped so no later tick runs a check against a closed window. The tray
            // icon is disposed, and the separate acceleration ball window is closed with the main
            // window.
            _automaticUpdateCheckTimer?.Stop();
            _automaticUpdateCheckTimer = null;
            _trayHelper?.Dispose();
            _trayHelper = null;
            _accelerationBall?.Close();
            _accelerationBall = null;
        }

        public void SetAccelerationBallEnabled(bool enabled)
        {
            // Enabling goes through ShowAccelerationBall, which also persists the setting.
            if (enabled)
            {
                ShowAccelerationBall();
            }
            else
            {
                // Hide rather than Close keeps the instance for the next show. The off state is
                // saved at once.
                _accelerationBall?.Hide();
                _applicationSettings.Store.AccelerationBallEnabled = false;
                _applicationSettings.SynchronizeStore();
            }
        }

        private void ShowAccelerationBall()
        {
            // Created lazily on first use; later calls show the same window again. The enabled
            // flag is written and synchronized on every call.
            _accelerationBall ??= new AccelerationBallWindow();
            _accelerationBall.Show();
            _applicationSettings.Store.AccelerationBallEnabled = true;
            _applicationSettings.SynchronizeStore();
        }

        /// <summary>
        /// 通过 Windows 事件日志获取真实开机时间
        /// </summary>
        private (TimeSpan? uptime, DateTime? bootTime, bool success) GetRealBootTime()
        {
            try
            {
                // The query selects event ID 100 in the diagnostics performance log, newest first,
                // so the single ReadEvent below returns the latest boot record.
                var query = new EventLogQuery("Microsoft-Windows-Diagnostics-Performance/Operational",
                    PathType.LogName, "*[System/EventID=100]")
                {
                    ReverseDirection = true,// 倒序，获取最新的开机事件
                    TolerateQueryErrors = true,// 容错，避免崩溃
                };

                using var reader = new EventLogReader(query);
                // Only the newest record is read. An empty log yields null and a failed result.
                using var eventRecord = reader.ReadEvent();
                if (eventRecord == null)
                    return (null, null, false);

                // 解析 BootTime 字段（毫秒），1秒 = 1000毫秒
                var bootTimeMs = eventRecord.Properties[0]?.Value as long?;
                // Property 0 is read as a millisecond count and property 1 as a time. If either
                // value has another type, the as cast gives null and the method reports failure.
                var eventTime = eventRecord.Properties[1]?.Value as DateTime?;

                if (bootTimeMs.HasValue && eventTime.HasValue)
                {
                    // The result is accepted only if the duration is from 3 to 1800 seconds. For
                    // example, 45000 ms gives 45 s and passes, 2000 ms gives 2 s and fails, and
                    // 1900000 ms gives 1900 s and fails.
                    var uptime = TimeSpan.FromMilliseconds(bootTimeMs.Value);
                    double uptimeSeconds = uptime.TotalSeconds;
                    // 结果合理性校验
                    if (uptimeSeconds is >= 3 and <= 1800)
                    {
                        // The event time is converted to local time. A successful result always
                        // carries both values, and a failed one carries two nulls.
                        return (uptime, eventTime.Value.ToLocalTime(), true);
                    }
                }
                return (null, null, false);
            }
            catch (Exception ex)
            {
                if (Log.Instance.IsTraceEnabled)
                    Log.Instance.Trace($"读取开机事件日志失败，降级使用TickCount方案", ex);
                // Any exception, such as a missing log or denied access, gives the same failure
                // tuple as an empty log, so callers only need to test the success flag.
                return (null, null, false);
            }
        }

        public void ToggleAccelerationBall()
        {
            // A ball that was never created, or is hidden, counts as not visible, so this branch
            // falls to ShowAccelerationBall.
            if (_accelerationBall?.IsVisible == true)
            {
                _accelerationBall.Hide();
                _applicationSettings.Store.AccelerationBallEnabled = false;
                _applicationSettings.SynchronizeStore();
            }
            else
            {
                ShowAccelerationBall();
            }
        }

        private void MainWindow_StateChanged(object? sender, EventArgs e)
        {
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Window state changed to {WindowState}");

            // Normal leaves efficiency mode and brings the window forward, and Minimized enters
            // efficiency mode. Maximized matches no case, so the current mode stays.
            switch (WindowState)
            {
                case WindowState.Normal:
                    SetEfficiencyMode(false);
                    BringToForeground();
                    break;

                case WindowState.Minimized:
                    SetEfficiencyMode(true);
                    break;
            }
        }

        /// <summary>
        /// Every time the window becomes visible, an update check is started. It still passes
        /// through the in-progress flag and the ShouldCheck throttle. The task is not awaited.
        /// Shown again from the tray, the window also leaves SendToTray's efficiency mode.
        /// </summary>
        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                return;

            // A window made visible while still minimized stays in efficiency mode.
            // MainWindow_StateChanged leaves it when the window is restored.
            if (WindowState != WindowState.Minimized)
                SetEfficiencyMode(false);
            // The returned task is discarded. Errors from the API call are caught inside
            // CheckForUpdatesFromApiAsync, and the flag is reset in CheckForUpdatesAsync's
            // finally.
            CheckForUpdatesAsync();
        }

        // ── Bottom bar indicator event handlers ────
        private void OpenLogIndicator_Click(object sender, MouseButtonEventArgs e) => OpenLog();
        /// <summary>
        /// Enter and Space activate the indicator the same way a click does; all other keys are
        /// ignored. The two KeyDown handlers below follow the same rule.
        /// </summary>
        private void OpenLogIndicator_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                case Key.Space:
                    OpenLog();
                    break;
            }
        }

        private void DeviceInfoIndicator_Click(object sender, MouseButtonEventArgs e)
        {
            ShowDeviceInfoWindow();
        }

        private void UserInfoIndicator_Click(object sender, MouseButtonEventArgs e)
        {
            showUserInfoWindow();
        }

        private void UpdateUserInfoIndicator()
        {
            // Logged-in users see their nickname, or the localized user label when it is blank.
            // Otherwise the login label and the bundled avatar are shown.
            var userStore = _userSettings.Store;
            if (userStore.IsLoggedIn)
            {
                _userInfoText.Text = string.IsNullOrWhiteSpace(userStore.NickName) ? LocalizedStrings.Get("Common_User") : userStore.NickName;
                // 尝试加载头像
                if (!string.IsNullOrWhiteSpace(userStore.UserHeadImg))
                {
                    try
                    {
                        // CacheOption.OnLoad keeps the decoded image in memory instead of reading
                        // the source on demand. An invalid URI, or an error at EndInit, falls to
                        // the bundled header image.
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.UriSource = new Uri(userStore.UserHeadImg);
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.EndInit();
                        _userAvatarIcon.Source = bitmap;
                    }
                    catch
                    {
                        _userAvatarIcon.Source = new BitmapImage(new Uri("/Assets/header.png", UriKind.Relative));
                    }
                }
                else
                {
                    _userAvatarIcon.Source = new BitmapImage(new Uri("/Assets/header.png", UriKind.Relative));
                }
            }
            else
            {
                _userInfoText.Text = LocalizedStrings.Get("Common_LogIn");
                _userAvatarIcon.Source = new BitmapImage(new Uri("/Assets/header.png", UriKind.Relative));
            }
        }

        private void DeviceInfoIndicator_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                case Key.Space:
                    ShowDeviceInfoWindow();
                    break;
            }
        }

        private void UpdateIndicator_Click(object sender, RoutedEventArgs e)
        {
            ShowUpdateWindow();
        }

        private void UpdateIndicator_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                case Key.Space:
                    ShowUpdateWindow();
                    break;
            }
        }

        private void UpdateIndicators()
        {
            // With the warning disabled, nothing is subscribed or queried, and the three
            // indicators keep their XAML visibility.
            if (DisableConflictingSoftwareWarning)
                return;

            // Handlers are attached before the status queries start. Dispatcher.Invoke moves each
            // visibility change to the UI thread, because the refresh can be raised off it. An
            // indicator shows only for SoftwareStatus.Enabled.
            _vantageDisabler.OnRefreshed += (_, e) => Dispatcher.Invoke(
                () => _vantageIndicator.Visibility = e.Status == SoftwareStatus.Enabled ? Visibility.Visible : Visibility.Collapsed);
            _legionZoneDisabler.OnRefreshed += (_, e) => Dispatcher.Invoke(
                () => _legionZoneIndicator.Visibility = e.Status == SoftwareStatus.Enabled ? Visibility.Visible : Visibility.Collapsed);
            _fnKeysDisabler.OnRefreshed += (_, e) => Dispatcher.Invoke(
                () => _fnKeysIndicator.Visibility = e.Status == SoftwareStatus.Enabled ? Visibility.Visible : Visibility.Collapsed);

            // The queries run one after another on a thread-pool thread so the window is not
            // blocked. The task is not awaited.
            _ = Task.Run(async () =>
            {
                // sequential execution, because we want a background operation
                await _vantageDisabler.GetStatusAsync().ConfigureAwait(false);
                await _legionZoneDisabler.GetStatusAsync().ConfigureAwait(false);
                await _fnKeysDisabler.GetStatusAsync().ConfigureAwait(false);
            });
        }

        private async Task CheckForUpdatesFromApiAsync(bool manualCheck)
        {
            try
            {
                var response = await _infoService.GetVersionAsync();
                // A code other than "200" or missing data clears the stored update and hides the
                // indicator. Only a manual check on a window that is not minimized shows an error,
                // using the server's msg when present.
                if (response.code != "200" || response.data == null)
                {
                    await _updateChecker.ClearUpdatesAsync();
                    _updateIndicator.Visibility = Visibility.Collapsed;

                    if (manualCheck && WindowState != WindowState.Minimized)
                    {
                        await SnackbarHelper.ShowAsync(Resource.MainWindow_CheckForUpdates_Error_Title,
                            string.IsNullOrWhiteSpace(response.msg) ? Resource.MainWindow_CheckForUpdates_Error_Unknown_Message : response.msg,
                            SnackbarType.Error);
                    }
                    return;
                }

                var update = response.data;
                // An unparsable version throws into the catch below, which clears the update,
                // hides the indicator and reports the error the same way.
                if (!TryParseVersion(update.VersionString, out var latestVersion))
                {
                    throw new InvalidOperationException($"Invalid update version_string: {update.VersionString}");
                }

                var currentVersion = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version();
                if (latestVersion <= currentVersion)
                {
                    await _updateChecker.ClearUpdatesAsync();
                    _updateIndicator.Visibility = Visibility.Collapsed;

                    if (manualCheck && WindowState != WindowState.Minimized)
                    {
                        await SnackbarHelper.ShowAsync(Resource.MainWindow_CheckForUpdates_Success_Title,
                            type: SnackbarType.Success);
                    }
                    return;
                }

                // Only absolute http or https URLs are accepted. AbsoluteUri passes the parsed,
                // normalized form on to the update checker.
                if (!Uri.TryCreate(update.Url, UriKind.Absolute, out var updateUri) ||
                    updateUri.Scheme is not ("http" or "https"))
                {
                    throw new InvalidOperationException($"Invalid update URL: {update.Url}");
                }

                var versionNumber = update.VersionString.Trim();
                // An UpgradeType of "1" is passed on as a flag here and, further down, also opens
                // the update window at once.
                await _updateChecker.SetUpdateFromApiAsync(
                    latestVersion,
                    versionNumber,
                    string.IsNullOrWhiteSpace(update.VersionInfo)
                        ? LocalizedStrings.Format("MainWindow_FoundNewVersionValue", versionNumber)
                        : update.VersionInfo.Trim(),
                    updateUri.AbsoluteUri,
                    update.UpgradeType == "1");

                _updateIndicatorText.Text = string.Format(Resource.MainWindow_UpdateAvailableWithVersion, versionNumber);

                // A manual check clears the earlier dismissal, so the indicator comes back even
                // after the update window was seen. Automatic checks keep it hidden once
                // dismissed.
                if (manualCheck)
                    _isUpdateIndicatorDismissed = false;
                _updateIndicator.Visibility = _isUpdateIndicatorDismissed ? Visibility.Collapsed : Visibility.Visible;

                if (manualCheck && WindowState != WindowState.Minimized)
                {
                    await SnackbarHelper.ShowAsync(
                        string.Format(Resource.MainWindow_UpdateAvailableWithVersion, versionNumber),
                        type: SnackbarType.Info);
                }

                // A minimized window gets no snackbar. It publishes an update notification
                // instead, and this happens for manual and automatic checks alike.
                if (WindowState == WindowState.Minimized)
                {
                    MessagingCenter.Publish(new NotificationMessage(NotificationType.UpdateAvailable, versionNumber));
                }

                if (update.UpgradeType == "1")
                {
                    // ShowUpdateWindow is modal and hides the indicator after it closes, so the
                    // indicator set just above disappears again.
                    ShowUpdateWindow();
                }
            }
            catch (Exception ex)
            {
                await _updateChecker.ClearUpdatesAsync();
                _updateIndicator.Visibility = Visibility.Collapsed;

                if (Log.Instance.IsTraceEnabled)
                    Log.Instance.Trace($"Error checking update API.", ex);

                if (manualCheck && WindowState != WindowState.Minimized)
                {
                    await SnackbarHelper.ShowAsync(Resource.MainWindow_CheckForUpdates_Error_Title,
                        Resource.MainWindow_CheckForUpdates_Error_Unknown_Message,
                        SnackbarType.Error);
                }
            }
        }

        private static bool TryParseVersion(string value, out Version version)
        {
            // Input is trimmed, a leading v or V is dropped, and a bare number gets ".0". For
            // example, " v3 " becomes 3.0, "V1.2.3" becomes 1.2.3, and "abc" becomes "abc.0",
            // which fails to parse.
            var normalized = value.Trim();
            if (normalized.StartsWith('v') || normalized.StartsWith('V'))
            {
                normalized = normalized[1..];
            }

            if (!normalized.Contains('.'))
                normalized += ".0";

            return Version.TryParse(normalized, out version);
        }

        /// <summary>
        /// A fire-and-forget wrapper for callers that cannot await. forceCheck is always false
        /// here.
        /// </summary>
        public async void CheckForUpdates(bool manualCheck = false)
        {
            await CheckForUpdatesAsync(manualCheck);
        }

        public async Task CheckForUpdatesAsync(bool manualCheck = false, bool forceCheck = false)
        {
            // The in-progress flag is tested before the throttle, so an overlapping call returns
            // without consulting ShouldCheck. manualCheck or forceCheck makes ShouldCheck receive
            // true.
            if (_isCheckingForUpdates)
                return;

            if (!_updateChecker.ShouldCheck(manualCheck || forceCheck))
                return;

            _isCheckingForUpdates = true;
            try
            {
                await CheckForUpdatesFromApiAsync(manualCheck);
            }
            finally
            {
                // The check is recorded and the flag cleared whatever the outcome, so the next
                // trigger is throttled from this attempt.
                _updateChecker.RecordCheck();
                _isCheckingForUpdates = false;
            }
        }

        private void StartAutomaticUpdateChecks()
        {
            // No timer is created when update checks are disabled or a timer already exists.
            if (_updateChecker.Disable || _automaticUpdateCheckTimer is not null)
            {
                return;
            }

            // A DispatcherTimer ticks on the UI thread, so the check and its indicator changes run
            // there. Each tick still passes through the in-progress flag and ShouldCheck.
            _automaticUpdateCheckTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(15),
            };
            _automaticUpdateCheckTimer.Tick += async (_, _) => await CheckForUpdatesAsync();
            _automaticUpdateCheckTimer.Start();
        }

        private void RestoreSize()
        {
            if (_applicationSettings.Store.WindowSize is null)
            {
                return;
            }

            // The stored size is clamped to the minimum, so a stored width of 600 with a MinWidth
            // of 800 becomes 800.
            Width = Math.Max(MinWidth, _applicationSettings.Store.WindowSize.Value.Width);
            Height = Math.Max(MinHeight, _applicationSettings.Store.WindowSize.Value.Height);

            ScreenHelper.UpdateScreenInfos();

            var primaryScreen = ScreenHelper.PrimaryScreen;
            if (primaryScreen is null)
            {
                return;
            }

            // The window is centred in the primary work area. With a work area 1920 wide starting
            // at 0 and a window 1200 wide, Left = (1920 − 1200) / 2 + 0 = 360. Without primary
            // screen info, only the size is applied.
            var screenSize = primaryScreen.Value.WorkArea;

            Left = ((screenSize.Width - Width) / 2) + screenSize.Left;
            Top = ((screenSize.Height - Height) / 2) + screenSize.Top;
        }

        private void SaveSize()
        {
            // When maximized or minimized, RestoreBounds gives the normal-state size, so the next
            // start opens at the normal size rather than the maximized one.
            _applicationSettings.Store.WindowSize = WindowState != WindowState.Normal
                ? new WindowSize(RestoreBounds.Width, RestoreBounds.Height)
                : new WindowSize(Width, Height);

            _applicationSettings.SynchronizeStore();
        }

        private void BringToForeground()
        {
            WindowExtensions.BringToForeground(this);
        }

        public void NavigateToPage(string pageTag)
        {
            BringToForeground();
            _navigationStore.Navigate(pageTag);
        }

        public void NavigateToStartupManagement()
        {
            BringToForeground();
            // The flag is set before navigating. If the page is already loaded, it is handled
            // below; otherwise RegisterDeviceStatusPage uses it when the page registers.
            _showStartupManagementWhenReady = true;
            _navigationStore.Navigate("deviceStatus");
            if (_currentDeviceStatusPage?.IsLoaded == true)
            {
                _showStartupManagementWhenReady = false;
                _currentDeviceStatusPage.ShowStartupManagement();
            }
        }

        private static void OpenLog()
        {
            try
            {
                // Nothing opens when the app data folder is missing. Otherwise Explorer receives
                // the log path as its argument, and failures are only traced.
                if (!Directory.Exists(Folders.AppData))
                {
                    return;
                }

                Process.Start("explorer", new[] { Log.Instance.LogPath });
            }
            catch (Exception ex)
            {
                if (Log.Instance.IsTraceEnabled)
                    Log.Instance.Trace($"Failed to open log.", ex);
            }
        }

        private void showUserInfoWindow()
        {
            // Both dialogs are modal and owned by this window. The indicator is refreshed on
            // Closed, so a login or logout shows at once.
            if (_userSettings.Store.IsLoggedIn)
            {
                Window window = new UserInfoWindow();
                window.Owner = this;
                window.Closed += (s, e) =>
                {
                    UpdateUserInfoIndicator();
                };
                window.ShowDialog();
            }
            else
            {
                Window window = new LoginWindow();
                window.Owner = this;
                // The login window is centred horizontally over this window and placed 50 units
                // below its top edge.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = this.Left + (this.Width - window.Width) / 2;
                window.Top = this.Top + 50;
                window.Closed += (s, e) =>
                {
                    UpdateUserInfoIndicator();
                };
                window.ShowDialog();
            }
        }

        private void ShowDeviceInfoWindow()
        {
            Window window = new DeviceInformationWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        public void ShowUpdateWindow()
        {
            // Modal; the lines after it run only once the update window closes. The indicator then
            // stays dismissed until a manual check resets it.
            Window window = new UpdateWindow();
            window.Owner = this;
            window.ShowDialog();
            _isUpdateIndicatorDismissed = true;
            _updateIndicator.Visibility = Visibility.Collapsed;
        }

        public void SendToTray()
        {
            // Nothing happens unless MinimizeToTray is on. Efficiency mode is applied before the
            // window is hidden.
            if (!_applicationSettings.Store.MinimizeToTray)
                return;

            SetEfficiencyMode(true);
            Hide();
            ShowInTaskbar = true;
        }

        private static unsafe void SetEfficiencyMode(bool enabled)
        {
            var pointer = IntPtr.Zero;

            try
            {
                // The setting applies to the whole process. It combines the priority class (idle
                // or normal) with execution-speed power throttling, set through
                // SetProcessInformation.
                var prioState = enabled ? PROCESS_CREATION_FLAGS.IDLE_PRIORITY_CLASS : PROCESS_CREATION_FLAGS.NORMAL_PRIORITY_CLASS;
                PInvoke.SetPriorityClass(PInvoke.GetCurrentProcess(), prioState);

                var powerThrottling = new PROCESS_POWER_THROTTLING_STATE
                {
                    Version = PInvoke.PROCESS_POWER_THROTTLING_CURRENT_VERSION, // 1
                    ControlMask = PInvoke.PROCESS_POWER_THROTTLING_EXECUTION_SPEED, // 1
                    StateMask = enabled ? PInvoke.PROCESS_POWER_THROTTLING_EXECUTION_SPEED : 0u, // 1 or 0
                };

                var size = Marshal.SizeOf<PROCESS_POWER_THROTTLING_STATE>();
                // The structure is copied into unmanaged memory for the native call. The finally
                // block frees it, and FreeHGlobal ignores IntPtr.Zero if allocation never
                // happened.
                pointer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(powerThrottling, pointer, false);

                // Process Information Class PROCESS_INFORMATION_CLASS.ProcessPowerThrottling
                PInvoke.SetProcessInformation(PInvoke.GetCurrentProcess(), PROCESS_INFORMATION_CLASS.ProcessPowerThrottling, pointer.ToPointer(), (uint)size);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// 注册一个设备状态页面，并转发它的抽屉请求事件到主窗口。 <br/>
        /// </summary>
        /// <param name="page"></param>
        public void RegisterDeviceStatusPage(DeviceStatusPage page)
        {
            // The previous page is unhooked first, so only the current page can open drawers and
            // each event has a single handler.
            if (_currentDeviceStatusPage is not null)
            {
                _currentDeviceStatusPage.OnHardwareInfoRequested -= DeviceStatusPage_OnHardwareInfoRequested;
                _currentDeviceStatusPage.OnStartupInfoRequested -= DeviceStatusPage_OnStartupInfoRequested;
                _currentDeviceStatusPage.OnPopupBlockRequested -= DeviceStatusPage_OnPopupBlockRequested;
                _currentDeviceStatusPage.OnRightClickRequested -= DeviceStatusPage_OnRightClickRequested;
            }

            _currentDeviceStatusPage = page;
            _currentDeviceStatusPage.OnHardwareInfoRequested += DeviceStatusPage_OnHardwareInfoRequested;
            _currentDeviceStatusPage.OnStartupInfoRequested += DeviceStatusPage_OnStartupInfoRequested;
            _currentDeviceStatusPage.OnPopupBlockRequested += DeviceStatusPage_OnPopupBlockRequested;
            _currentDeviceStatusPage.OnRightClickRequested += DeviceStatusPage_OnRightClickRequested;

            // A pending startup-management request from NavigateToStartupManagement is carried out
            // once the page registers.
            if (_showStartupManagementWhenReady)
            {
                _showStartupManagementWhenReady = false;
                _currentDeviceStatusPage.ShowStartupManagement();
            }
        }

        private void DeviceStatusPage_OnHardwareInfoRequested(object? sender, EventArgs e)
        {
            OpenDrawer(DrawerType.HardwareInfo);
        }

        private void DeviceStatusPage_OnStartupInfoRequested(object? sender, List<DeviceStatusPage.StartupItem> items)
        {
            // The items are stored before OpenDrawer, because the StartupManagement case builds
            // its drawer from _startupItems.
            _startupItems = items;
            OpenDrawer(DrawerType.StartupManagement);
        }

        private void DeviceStatusPage_OnPopupBlockRequested(object? sender, EventArgs e)
        {
            OpenDrawer(DrawerType.PopupBlock);
        }

        private void DeviceStatusPage_OnRightClickRequested(object? sender, EventArgs e)
        {
            OpenDrawer(DrawerType.RightClickManagement);
        }

        // ── Drawer data population ────────────────────────────

        private string RefreshPopupBlockRules()
        {
            // The collection is rebuilt from the service's rules on every drawer open. Each new
            // view model writes changes to its Enabled property back to the service by rule name.
            _popupBlockRules.Clear();

            foreach (var rule in _popupBlockService.Rules)
            {
                var vm = new PopupRuleViewModel(rule)
                {
                    BlockedCountDisplay = string.Format(Resource.PopupBlockManage_EnabledRule, PopupRuleLocalization.GetDisplayName(rule.Name))
                };
                vm.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(PopupRuleViewModel.Enabled))
                    {
                        _popupBlockService.SetRuleEnabled(rule.Name, vm.Enabled);
                    }
                };
                _popupBlockRules.Add(vm);
            }

            // The returned text carries the service's total blocked count, read after the rows are
            // rebuilt.
            return string.Format(Resource.PopupBlockManage_TotalBlocked, _popupBlockService.TotalBlockedCount);
        }

        /// <summary>
        /// Scans the shell verbs under HKLM\Software\Classes and HKCU\Software\Classes, apart:
        /// HKCR, their merged view, would list each per-user entry a second time. Unreadable
        /// locations and entries are skipped without error.
        /// </summary>
        internal string RefreshRightClickItems()
        {
            _rightClickItems.Clear();

            // Ten locations: five shell parents (all files, directories, directory background,
            // drives, folders), once under each hive.
            var registryConfigs = new (RegistryKey root, string path, string sourceDescription)[]
            {
                (Registry.LocalMachine, @"Software\Classes\*\shell", LocalizedStrings.Get("Common_RightClickMenuFile")),
                (Registry.LocalMachine, @"Software\Classes\Directory\shell", LocalizedStrings.Get("Common_RightClickMenuFolder")),
                (Registry.LocalMachine, @"Software\Classes\Directory\Background\shell", LocalizedStrings.Get("Common_RightClickMenuDesktopBackground")),
                (Registry.LocalMachine, @"Software\Classes\Drive\shell", LocalizedStrings.Get("Common_RightClickMenuDrive")),
                (Registry.LocalMachine, @"Software\Classes\Folder\shell", LocalizedStrings.Get("Common_RightClickMenuFolderExtension")),
                (Registry.CurrentUser, @"Software\Classes\*\shell", LocalizedStrings.Get("Common_RightClickMenuFileCurrentUser")),
                (Registry.CurrentUser, @"Software\Classes\Directory\shell", LocalizedStrings.Get("Common_RightClickMenuFolderCurrentUser")),
                (Registry.CurrentUser, @"Software\Classes\Directory\Background\shell", LocalizedStrings.Get("Common_RightClickMenuDesktopBackgroundCurrentUser")),
                (Registry.CurrentUser, @"Software\Classes\Drive\shell", LocalizedStrings.Get("Common_RightClickMenuDriveCurrentUser")),
                (Registry.CurrentUser, @"Software\Classes\Folder\shell", LocalizedStrings.Get("Common_RightClickMenuFolderCurrentUserExtension")),
            };

            // Items are gathered and sorted before any is added, so the bound collection receives
            // them already in final order.
            var allItems = new List<RightClickItem>();

            foreach (var (rootKey, shellPath, sourceDesc) in registryConfigs)
            {
                try
                {
                    // A missing location is skipped; an exception while opening or listing it
                    // skips the whole location.
                    using var key = rootKey.OpenSubKey(shellPath);
                    if (key is null)
                        continue;

                    foreach (var keyName in key.GetSubKeyNames())
                    {
                        try
                        {
                            using var subKey = key.OpenSubKey(keyName);
                            if (subKey is null)
                                continue;

                            // The display name starts as the key name, a non-empty (Default) value
                            // replaces it, and a non-empty MUIVerb replaces that. For example, key
                            // "edit" with (Default) "Edit file" and no MUIVerb shows "Edit file".
                            var displayName = keyName;
                            // The command stays empty when there is no command subkey or its
                            // default value is empty.
                            var command = "";

                            // (Default) value is the menu display name
                            var defaultValue = subKey.GetValue("") as string;
                            if (!string.IsNullOrEmpty(defaultValue))
                                displayName = defaultValue;

                            // MUIVerb may shadow the (Default) value
                            var muiVerb = subKey.GetValue("MUIVerb") as string;
                            if (!string.IsNullOrEmpty(muiVerb))
                                displayName = muiVerb;

                            // Command from shell\command
                            using var cmdKey = subKey.OpenSubKey("command");
                            if (cmdKey is not null)
                            {
                                var cmdDefault = cmdKey.GetValue("") as string;
                                if (!string.IsNullOrEmpty(cmdDefault))
                                    command = cmdDefault;
                            }

                            // Any Extended value, whatever its data, marks the verb as disabled.
                            // Windows shows such verbs only on Shift+right-click.
                            bool isEnabled = subKey.GetValue("Extended") is null;

                            var item = new RightClickItem
                            {
                                KeyName = keyName,
                                DisplayName = displayName,
                                Command = command,
                                SourceDescription = sourceDesc,
                                RegistryRoot = rootKey,
                                RegistrySubPath = shellPath,
                            };
                            item.LoadEnabledState(isEnabled);
                            allItems.Add(item);
                        }
                        catch
                        {
                            // Skip individual inaccessible entries
                        }
                    }
                }
                catch
                {
                    // Skip inaccessible locations
                }
            }

            // Sort by source then name for stable presentation
            foreach (var item in allItems.OrderBy(i => i.SourceDescription).ThenBy(i => i.DisplayName))
            {
                _rightClickItems.Add(item);
            }

            // For example, 12 items of which 3 carry Extended give a total of 12 and a disabled
            // count of 3 in the localized text.
            int total = _rightClickItems.Count;
            int disabled = _rightClickItems.Count(i => !i.IsEnabled);
            return LocalizedStrings.Format("RightClickManagementWindow_ValueItemsValue2ItemsAreDisabled", total, disabled);
        }


    }

}
