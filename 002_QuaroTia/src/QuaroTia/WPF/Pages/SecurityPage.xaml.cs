/*
 * Shows the state of six Windows security areas as a two-column grid of cards. When the page
 * loads, RefreshAsync queries the injected WindowsSecurityService for all six areas at once. It
 * pairs each result list with a title, description and icon, and passes the array to BuildCards,
 * which places the cards built by CreateCard. Each card colours its icon by the worst status among
 * its items and lists every item with a coloured dot. Clicking a card opens the matching Windows
 * Security page through a windowsdefender: URI, and two button handlers navigate to separate zone
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Wpf.Ui.Common;
using QuaroTia.Lib;
using QuaroTia.Lib.Services;

namespace QuaroTia.WPF.Pages;

public partial class SecurityPage : Wpf.Ui.Controls.UiPage
{
    /// <summary>
    /// Resolved from the container once per page instance, when the field initializer runs before
    /// the constructor body.
    /// </summary>
    private readonly WindowsSecurityService _securityService = IoCContainer.Resolve<WindowsSecurityService>();

    /// <summary>
    /// Status colours shared by every page instance and card: good, warning, error, and a grey used
    /// for any other or empty state.
    /// </summary>
    private static readonly Brush GoodBrush = new SolidColorBrush(Color.FromRgb(76, 175, 80));
    private static readonly Brush WarningBrush = new SolidColorBrush(Color.FromRgb(255, 152, 0));
    private static readonly Brush ErrorBrush = new SolidColorBrush(Color.FromRgb(244, 67, 54));
    private static readonly Brush UnknownBrush = new SolidColorBrush(Color.FromRgb(158, 158, 158));

    public SecurityPage()
    {
        InitializeComponent();
        // Loaded can fire again when the page is shown again, so each firing reruns RefreshAsync.
        // That method clears the old cards first, so they do not pile up.
        Loaded += async (_, _) => await RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        _loader.IsLoading = true;
        // Clearing before the await leaves the panel empty while data loads. If any of the six
        // queries throws, WhenAll faults, the catch below runs and the panel stays empty.
        _content.Children.Clear();

        try
        {
            // The six calls run concurrently and WhenAll returns their lists in argument order, so
            // results[0]..results[5] must stay aligned with the category rows below.
            // ConfigureAwait(true) resumes on the UI thread, which the grid building after it
            // needs.
            var results = await Task.WhenAll(
                _securityService.GetVirusThreatProtectionAsync(),
                _securityService.GetFirewallProtectionAsync(),
                _securityService.GetAppBrowserControlAsync(),
                _securityService.GetDeviceSecurityAsync(),
                _securityService.GetPerformanceHealthAsync(),
                _securityService.GetProtectionHistoryAsync()
            ).ConfigureAwait(true);

            // Each tuple gives a card its title, description, icon and items. The titles also
            // select the click action in CreateCard, so a renamed title must be changed there too.
            var categories = new[]
            {
                ("病毒和威胁防护", "监视设备的威胁并实时保护设备免受恶意软件侵扰。", SymbolRegular.ShieldCheckmark24, results[0]),
                ("防火墙和网络保护", "通过防火墙保护设备免受网络威胁和未经授权的访问。", SymbolRegular.ShieldCheckmark24, results[1]),
                ("应用和浏览器控制", "使用 SmartScreen 和 Exploit 保护增强应用和浏览器安全性。", SymbolRegular.Globe24, results[2]),
                ("设备安全性", "通过安全启动、TPM 和虚拟化安全提供更高级别的硬件安全。", SymbolRegular.DeveloperBoard24, results[3]),
                ("设备性能和运行状况", "检查 Windows Update 和存储空间状态，确保设备高效运行。", SymbolRegular.Heart24, results[4]),
                ("保护历史记录", "查看 Windows Defender 的最新保护操作和安全建议。", SymbolRegular.History24, results[5])
            };

            BuildCards(categories);
        }
        catch (Exception)
        {
            // 静默失败
        }
        finally
        {
            // Runs whether the queries succeed or fail, so the loading indicator is always
            // switched off.
            _loader.IsLoading = false;
        }
    }

    /// <summary>
    /// Lays the categories out row by row in a grid of two equal-width star columns, then adds the
    /// finished grid to the content panel in one step.
    /// </summary>
    private void BuildCards((string Category, string Description, SymbolRegular Icon, List<WindowsSecurityService.SecurityItem> Items)[] categories)
    {
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            }
        };

        for (var i = 0; i < categories.Length; i++)
        {
            // Index 5, for example, gives row 5/2 = 2 and column 5%2 = 1, so six categories fill
            // three rows. An odd count would leave the right cell of the last row empty.
            var row = i / 2;
            var col = i % 2;

            var (category, description, icon, items) = categories[i];

            // A row is added only when a card at an even index starts it, so the row count stays
            // equal to half the count rounded up. Auto height sizes each row to its taller card.
            if (row >= grid.RowDefinitions.Count)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var card = CreateCard(category, description, icon, items);
            // Left cards get a right margin of 12 and right cards a left margin of 12, giving a
            // 24-unit gap between the columns. The bottom margin of 20 spaces the rows apart.
            card.Margin = col == 0 ? new Thickness(0, 0, 12, 20) : new Thickness(12, 0, 0, 20);
            Grid.SetRow(card, row);
            Grid.SetColumn(card, col);

            grid.Children.Add(card);
        }

        _content.Children.Add(grid);
    }

    /// <summary>
    /// Builds a header of icon, title and description, then one line per status item, all wrapped
    /// in a rounded white Border with a soft drop shadow.
    /// </summary>
    private Border CreateCard(string name, string description, SymbolRegular icon, List<WindowsSecurityService.SecurityItem> items)
    {
        // 外层容器
        var mainStack = new StackPanel { Margin = new Thickness(16) };

        // 头部：图标 + 标题
        var headerPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 12)
        };

        // The icon colour summarises all items through GetOverallBrush, while each item line below
        // uses its own status colour.
        var iconControl = new Wpf.Ui.Controls.SymbolIcon
        {
            Symbol = icon,
            FontSize = 28,
            Foreground = GetOverallBrush(items)
        };
        headerPanel.Children.Add(iconControl);

        var titlePanel = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

        var titleText = new TextBlock
        {
            Text = name,
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(31, 41, 55))
        };
        titlePanel.Children.Add(titleText);

        var descText = new TextBlock
        {
            Text = description,
            FontSize = 12,
            Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128)),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 2, 0, 0)
        };
        titlePanel.Children.Add(descText);

        headerPanel.Children.Add(titlePanel);
        mainStack.Children.Add(headerPanel);

        // 每项状态
        foreach (var item in items)
        {
            // An empty item list adds no lines, leaving only the header and a grey icon.
            var itemPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 8)
            };

            var dot = new Ellipse
            {
                Width = 10,
                Height = 10,
                Fill = GetStatusBrush(item.Status),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            itemPanel.Children.Add(dot);

            var itemText = new TextBlock
            {
                Text = $"{item.Name}: {item.StatusText}",
                FontSize = 13,
                Foreground = GetTextBrush(item.Status),
                TextWrapping = TextWrapping.Wrap
            };
            itemPanel.Children.Add(itemText);

            mainStack.Children.Add(itemPanel);
        }

        // 卡片容器
        var card = new Border
        {
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(16),
            Background = Brushes.White,
            Effect = new DropShadowEffect
            {
                BlurRadius = 12,
                ShadowDepth = 4,
                Color = Color.FromRgb(229, 231, 235),
                Opacity = 0.8,
                Direction = 270
            },
            Child = mainStack
        };

        // 卡片点击事件
        if (name == "病毒和威胁防护")
        {
            // The title is compared with the exact strings used in RefreshAsync. A title that
            // matches none of these branches gets no hand cursor and no click action.
            card.Cursor = System.Windows.Input.Cursors.Hand;
            card.MouseLeftButtonUp += (s, e) => OpenVirusThreatProtection();
        }
        else if (name == "防火墙和网络保护")
        {
            card.Cursor = System.Windows.Input.Cursors.Hand;
            card.MouseLeftButtonUp += (s, e) => OpenFirewallProtection();
        }
        else if (name == "应用和浏览器控制")
        {
            card.Cursor = System.Windows.Input.Cursors.Hand;
            card.MouseLeftButtonUp += (s, e) => OpenAppBrowserControl();
        }
        else if (name == "设备安全性")
        {
            card.Cursor = System.Windows.Input.Cursors.Hand;
            card.MouseLeftButtonUp += (s, e) => OpenDeviceSecurity();
        }
        else if (name == "设备性能和运行状况")
        {
            card.Cursor = System.Windows.Input.Cursors.Hand;
            card.MouseLeftButtonUp += (s, e) => OpenDevicePerformanceHealth();
        }
        else if (name == "保护历史记录")
        {
            card.Cursor = System.Windows.Input.Cursors.Hand;
            card.MouseLeftButtonUp += (s, e) => OpenProtectionHistory();
        }

        return card;
    }

    /// <summary>
    /// Creates a new page instance on each click and navigates to it through the page's
    /// NavigationService.
    /// </summary>
    private void IsolatedZoneButton_Click(object sender, RoutedEventArgs e) => NavigationService.Navigate(new IsolatedZonePage());

    private void TrustedZoneButton_Click(object sender, RoutedEventArgs e) => NavigationService.Navigate(new TrustedZonePage());

    /// <summary>
    /// UseShellExecute is required because the target is a windowsdefender: URI, not an executable,
    /// so the shell must hand it to its registered protocol handler. Any exception from
    /// Process.Start, such as a missing handler, is swallowed, so the click does nothing.
    /// </summary>
    private void OpenFirewallProtection()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "windowsdefender://network/",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // 静默失败
        }
    }

    /// <summary>
    /// Same pattern as OpenFirewallProtection, opening the app and browser control page.
    /// </summary>
    private void OpenAppBrowserControl()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "windowsdefender://appbrowser/",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // 静默失败
        }
    }

    /// <summary>
    /// Same pattern, opening the device security page.
    /// </summary>
    private void OpenDeviceSecurity()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "windowsdefender://devicesecurity/",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // 静默失败
        }
    }

    /// <summary>
    /// Same pattern, opening the device performance and health page.
    /// </summary>
    private void OpenDevicePerformanceHealth()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "windowsdefender://perfhealth/",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // 静默失败
        }
    }

    /// <summary>
    /// Same pattern, opening the protection history page.
    /// </summary>
    private void OpenProtectionHistory()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "windowsdefender://history/",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // 静默失败
        }
    }

    /// <summary>
    /// Same pattern, opening the virus and threat protection page.
    /// </summary>
    private void OpenVirusThreatProtection()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "windowsdefender://threat/",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // 静默失败
        }
    }

    /// <summary>
    /// Checks are ordered error, then warning, then all-good. [Good, Warning, Error] gives red
    /// because one error outranks the rest. [Good, Warning] gives orange. [Good, Good] gives green.
    /// [Good, X], where X is any other status, gives grey because not every item is Good. An empty
    /// list is grey.
    /// </summary>
    private static Brush GetOverallBrush(List<WindowsSecurityService.SecurityItem> items)
    {
        if (items.Count == 0) return UnknownBrush;
        if (items.Any(i => i.Status == WindowsSecurityService.SecurityStatus.Error)) return ErrorBrush;
        if (items.Any(i => i.Status == WindowsSecurityService.SecurityStatus.Warning)) return WarningBrush;
        if (items.All(i => i.Status == WindowsSecurityService.SecurityStatus.Good)) return GoodBrush;
        return UnknownBrush;
    }

    /// <summary>
    /// Maps a single item's status to its dot colour. Any value other than the three named statuses
    /// falls through to grey.
    /// </summary>
    private static Brush GetStatusBrush(WindowsSecurityService.SecurityStatus status)
    {
        return status switch
        {
            WindowsSecurityService.SecurityStatus.Good => GoodBrush,
            WindowsSecurityService.SecurityStatus.Warning => WarningBrush,
            WindowsSecurityService.SecurityStatus.Error => ErrorBrush,
            _ => UnknownBrush
        };
    }

    /// <summary>
    /// Uses the same mapping as GetStatusBrush but is kept as its own method for the item text
    /// colour.
    /// </summary>
    private static Brush GetTextBrush(WindowsSecurityService.SecurityStatus status)
    {
        return status switch
        {
            WindowsSecurityService.SecurityStatus.Good => GoodBrush,
            WindowsSecurityService.SecurityStatus.Warning => WarningBrush,
            WindowsSecurityService.SecurityStatus.Error => ErrorBrush,
            _ => UnknownBrush
        };
    }
}
