/*
 * Finds the chat client's cache folders on disk, measures them, shows them as checkable cards
 * grouped by category, and deletes the contents of the folders the user checks. Scanning runs on a
 * thread-pool thread in ScanWeChatCacheStatic, which touches no controls. The UI thread then puts
 * the results in _scanItems and rebuilds the cards in RenderResults. A static result list with a
 * timestamp lets a prescan, or the last scan of an earlier page instance, show at once if it is
 * under 120 seconds old; it is dropped on first use. Cleaning runs on a worker thread with a
 * cancellation token, reports progress through the Dispatcher and ends with a fresh scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Utils;
using QuaroTia.WPF.Windows.Dialogs;

namespace QuaroTia.WPF.Pages;

public partial class WeChatCleanPage : Page
{
    /// <summary>
    /// Holds the items of the current scan, sorted largest first after a page scan. Every card,
    /// summary tile and total reads from this list, and each item's IsChecked field is the only
    /// record of the user's selection.
    /// </summary>
    private List<WeChatCleanItem> _scanItems = new();
    /// <summary>
    /// Set only while a clean is running. CancelButton_Click cancels through it, and
    /// CleanButton_Click disposes it and sets it back to null afterwards.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;

    /// <summary>
    /// Marks when s_cachedResults was stored. Together with the 120-second window below, it decides
    /// whether a new page instance may reuse those results instead of scanning.
    /// </summary>
    private static DateTime s_cacheTime = DateTime.MinValue;
    private static readonly TimeSpan s_cacheValidDuration = TimeSpan.FromSeconds(120);

    public WeChatCleanPage()
    {
        InitializeComponent();
        // The constructor cannot await, so the scan starts here and carries on after construction;
        // its continuations run back on the UI thread's context.
        _ = AutoScanAsync();
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        // Goes back in the hosting Frame's journal when that is possible. Otherwise it navigates
        // the frame to a new CleanPage, and it does nothing when no Frame encloses the page.
        var frame = FindParentFrame();
        if (frame != null && frame.CanGoBack)
        {
            frame.GoBack();
            return;
        }
        frame?.Navigate(new CleanPage());
    }

    private Frame? FindParentFrame()
    {
        // Walks up the visual tree from this page and returns the first Frame it meets. It returns
        // null when the page is not inside a Frame.
        for (DependencyObject? current = this; current != null; current = VisualTreeHelper.GetParent(current))
        {
            if (current is Frame frame)
                return frame;
        }
        return null;
    }

    /// <summary>
    /// Shared by every page instance and by the static prescan. PreScanAsync and
    /// ScanWeChatCacheAsync write it, and AutoScanAsync sets it back to null when it takes the
    /// results.
    /// </summary>
    private static List<WeChatCleanItem>? s_cachedResults;

    private async Task AutoScanAsync()
    {
        // Both buttons stay disabled until results are shown. The clean button is enabled again
        // only through UpdateCleanButtonState, and only when at least one item is checked.
        _scanButton.IsEnabled = false;
        _cleanButton.IsEnabled = false;

        // 使用预扫描缓存（进入页面瞬间显示）
        if (s_cachedResults != null && DateTime.Now - s_cacheTime < s_cacheValidDuration)
        {
            // Cached results stored 90 seconds earlier are used at once, while results stored 125
            // seconds earlier fail the age check and lead to a fresh scan. The list object itself
            // is taken over, not copied.
            _scanItems = s_cachedResults;
            s_cachedResults = null; // 用一次就丢弃，避免数据过期
            _scanButton.IsEnabled = true;
            // RenderResults also recomputes the totals and the clean button state from the
            // IsChecked values the cached items already carry.
            RenderResults();
            return;
        }

        // No usable cache is available, so the page scans now. ScanWeChatCacheAsync also refreshes
        // the static cache for the next page instance.
        await ScanWeChatCacheAsync();
        _scanButton.IsEnabled = true;
    }

    /// <summary>
    /// 预扫描微信缓存（启动后台线程预加载，不绑定任何UI控件）。
    /// 用户进入页面时直接使用缓存结果，无需重新扫描。
    /// </summary>
    internal static async Task PreScanAsync()
    {
        // Writes only the static list and timestamp, so it can run before any page exists. A
        // failure leaves whatever was cached earlier in place, and in that case the page scans
        // normally when it opens.
        try
        {
            s_cachedResults = await Task.Run(() => ScanWeChatCacheStatic());
            s_cacheTime = DateTime.Now;
        }
        catch (Exception)
        {
            // 预扫描失败不影响正常使用，进入页面时会正常扫描
        }
    }

    /// <summary>
    /// 静态版扫描方法（线程安全，不访问 UI 控件），用于预扫描。
    /// </summary>
    private static List<WeChatCleanItem> ScanWeChatCacheStatic()
    {
        // Builds one item per non-empty folder in three passes: account subfolders under each data
        // directory, three named folders under each AppData root, and each LocalAppData root taken
        // whole. Each level catches its own exceptions, so an unreadable path loses only its own
        // items. The method returns whatever it gathered, which may be an empty list.
        var result = new List<WeChatCleanItem>();

        try
        {
            // Each returned folder is treated as a parent whose immediate subfolders are accounts.
            var cachePaths = WeChatPathHelper.GetWeChatDataDirectories();

            foreach (var scanPath in cachePaths)
            {
                if (!Directory.Exists(scanPath)) continue;

                try
                {
                    // Every subfolder counts as an account, whatever its name, and its folder name
                    // becomes the first part of each label.
                    var userDirs = Directory.GetDirectories(scanPath);
                    foreach (var userDir in userDirs)
                    {
                        try
                        {
                            var userName = Path.GetFileName(userDir);
                            // Maps pattern keys to a display name, description and category. A key
                            // missing from this map skips that pattern entirely.
                            var cacheDisplayNames = WeChatPathHelper.GetCacheItemDisplayNames();

                            // 三个子目录结构：
                            // 1. userDir/FileStorage/xxx
                            // 2. userDir/xxx
                            // 3. userDir/msg/xxx/（视频缓存等）
                            var dirPatterns = new[]
                            {
                                ("File", new[] { Path.Combine(userDir, "FileStorage", "File"), Path.Combine(userDir, "File") }),
                                ("Image", new[] { Path.Combine(userDir, "FileStorage", "Image"), Path.Combine(userDir, "Image") }),
                                ("Video", new[] { Path.Combine(userDir, "FileStorage", "Video"), Path.Combine(userDir, "Video") }),
                                ("MsgAttach", new[] { Path.Combine(userDir, "FileStorage", "MsgAttach"), Path.Combine(userDir, "MsgAttach") }),
                                ("MsgFile", new[] { Path.Combine(userDir, "FileStorage", "MsgFile"), Path.Combine(userDir, "MsgFile") }),
                                ("cache", new[] { Path.Combine(userDir, "cache") }),
                                ("temp", new[] { Path.Combine(userDir, "temp") }),
                                ("apm_record", new[] { Path.Combine(userDir, "apm_record") }),
                                ("resource", new[] { Path.Combine(userDir, "resource") }),
                                ("business", new[] { Path.Combine(userDir, "business") }),
                                ("msg_attach", new[] { Path.Combine(userDir, "msg", "attach") }),
                                ("msg_file", new[] { Path.Combine(userDir, "msg", "file") }),
                                ("msg_video", new[] { Path.Combine(userDir, "msg", "video") }),
                                ("msg_migrate_file", new[] { Path.Combine(userDir, "msg", "migrate", "file") }),
                                ("msg_migrate_video", new[] { Path.Combine(userDir, "msg", "migrate", "video") }),
                            };

                            // Patterns with two paths check both the FileStorage-nested location
                            // and the top-level one. Each path that exists and is non-empty
                            // becomes its own item, so one account can produce two items for the
                            // same key.
                            foreach (var (dirKey, dirPaths) in dirPatterns)
                            {
                                if (!cacheDisplayNames.TryGetValue(dirKey, out var displayInfo)) continue;

                                foreach (var dirPath in dirPaths)
                                {
                                    try
                                    {
                                        if (!Directory.Exists(dirPath)) continue;
                                        var size = GetDirectorySizeStatic(dirPath);
                                        // A zero-byte folder yields no item; this includes a
                                        // folder whose files could not be read, because their
                                        // sizes add nothing.
                                        if (size > 0)
                                        {
                                            // The label joins the account folder name and the
                                            // display name. For example, folder abc with display
                                            // name Images gives "abc - Images".
                                            result.Add(new WeChatCleanItem
                                            {
                                                Label = $"{userName} - {displayInfo.DisplayName}",
                                                Description = displayInfo.Description,
                                                SizeBytes = size,
                                                Category = displayInfo.Category,
                                                DirectoryPath = dirPath
                                            });
                                        }
                                    }
                                    catch { /* 单个子目录扫描失败继续 */ }
                                }
                            }
                        }
                        catch { /* 单个微信账号扫描失败继续 */ }
                    }
                }
                catch { /* 扫描路径访问失败继续 */ }
            }

            // ---- 扫描微信 AppData 目录 ----
            foreach (var appDataRoot in WeChatPathHelper.GetWeChatAllAppDataPaths())
            {
                // Each AppData root adds up to three items, all in the other-caches category.
                // These steps have no try block of their own, so an exception here reaches only
                // the outer catch, which returns the items gathered so far.
                if (!Directory.Exists(appDataRoot)) continue;

                // XPlugin/Plugins - 小程序/插件数据
                var pluginsDir = Path.Combine(appDataRoot, "XPlugin", "Plugins");
                if (Directory.Exists(pluginsDir))
                {
                    var pluginsSize = GetDirectorySizeStatic(pluginsDir);
                    if (pluginsSize > 0)
                    {
                        result.Add(new WeChatCleanItem
                        {
                            Label = LocalizedStrings.Get("WeChatCleanPage_WeChatPlugInCache"),
                            Description = LocalizedStrings.Get("WeChatCleanPage_WeChatAppletAndPlugInData"),
                            SizeBytes = pluginsSize,
                            Category = LocalizedStrings.Get("Common_OtherCaches"),
                            DirectoryPath = pluginsDir
                        });
                    }
                }

                // radium - 应用运行时缓存
                var radiumDir = Path.Combine(appDataRoot, "radium");
                if (Directory.Exists(radiumDir))
                {
                    var radiumSize = GetDirectorySizeStatic(radiumDir);
                    if (radiumSize > 0)
                    {
                        result.Add(new WeChatCleanItem
                        {
                            Label = LocalizedStrings.Get("WeChatCleanPage_WeChatApplicationCache"),
                            Description = LocalizedStrings.Get("WeChatCleanPage_WeChatApplicationRuntimeCache"),
                            SizeBytes = radiumSize,
                            Category = LocalizedStrings.Get("Common_OtherCaches"),
                            DirectoryPath = radiumDir
                        });
                    }
                }

                // log - 日志文件
                var logDir = Path.Combine(appDataRoot, "log");
                if (Directory.Exists(logDir))
                {
                    var logSize = GetDirectorySizeStatic(logDir);
                    if (logSize > 0)
                    {
                        result.Add(new WeChatCleanItem
                        {
                            Label = LocalizedStrings.Get("WeChatCleanPage_WeChatLogFiles"),
                            Description = LocalizedStrings.Get("WeChatCleanPage_WeChatOperationLog"),
                            SizeBytes = logSize,
                            Category = LocalizedStrings.Get("Common_OtherCaches"),
                            DirectoryPath = logDir
                        });
                    }
                }
            }

            // ---- 扫描微信 LocalAppData ----
            foreach (var localAppDataRoot in WeChatPathHelper.GetWeChatAllLocalAppDataPaths())
            {
                if (!Directory.Exists(localAppDataRoot)) continue;

                // The whole LocalAppData root is measured as one item. Cleaning this item empties
                // everything under that root.
                var size = GetDirectorySizeStatic(localAppDataRoot);
                if (size > 0)
                {
                    result.Add(new WeChatCleanItem
                    {
                        Label = LocalizedStrings.Get("WeChatCleanPage_WeChatLocalCache"),
                        Description = LocalizedStrings.Get("WeChatCleanPage_WeChatLocalApplicationData"),
                        SizeBytes = size,
                        Category = LocalizedStrings.Get("Common_OtherCaches"),
                        DirectoryPath = localAppDataRoot
                    });
                }
            }
        }
        catch (Exception)
        {
            // 扫描过程异常
        }

        // The list is returned in discovery order. The page scan sorts it, but the prescan stores
        // it as it is.
        return result;
    }

    /// <summary>
    /// Event handlers like this one have to be async void. The scan button is enabled again only
    /// after the scan and render finish, so this button cannot start a second scan while one is
    /// running.
    /// </summary>
    private async void ScanButton_Click(object sender, RoutedEventArgs e)
    {
        _scanButton.IsEnabled = false;
        _cleanButton.IsEnabled = false;

        await ScanWeChatCacheAsync();

        _scanButton.IsEnabled = true;
    }

    /// <summary>
    /// Resets every summary text to a scanning placeholder, scans off the UI thread, sorts the
    /// results, stores a copy as the static cache and renders. When it is called from the UI
    /// thread, the code after the await resumes there, which is what allows the later lines to set
    /// fields and touch controls.
    /// </summary>
    private async Task ScanWeChatCacheAsync()
    {
        // Show empty state initially
        _emptyState.Visibility = Visibility.Visible;
        _resultsScrollViewer.Visibility = Visibility.Collapsed;
        _resultsPanel.Children.Clear();
        _totalSizeText.Text = LocalizedStrings.Get("Common_Scanning");
        _totalCacheSizeText.Text = LocalizedStrings.Get("Common_Scanning");
        _totalCacheUnitText.Text = "";
        _fileSizeText.Text = LocalizedStrings.Get("Common_Scanning");
        _imageSizeText.Text = LocalizedStrings.Get("Common_Scanning");
        _videoSizeText.Text = LocalizedStrings.Get("Common_Scanning");
        _otherSizeText.Text = LocalizedStrings.Get("Common_Scanning");
        _cleanButton.IsEnabled = false;
        _cleanButtonText.Text = LocalizedStrings.Get("Common_CleanUpNow");

        // 后台线程扫描（不阻塞 UI 线程）
        var scanned = await Task.Run(() => ScanWeChatCacheStatic());

        // RenderResults starts a new header each time the category changes. After sorting by size,
        // items of one category that are not next to each other get separate headers. For example,
        // Image 500 MB, File 300 MB and Image 100 MB produce the headers Image, File, Image.
        _scanItems = scanned.OrderByDescending(i => i.SizeBytes).ToList();

        // Cache for next page navigation
        s_cachedResults = new List<WeChatCleanItem>(_scanItems);
        // The copy above is a new list but holds the same item objects. IsChecked changes made on
        // this page therefore carry over to a page that later takes the cache.
        s_cacheTime = DateTime.Now;

        // After the await this already runs on the UI thread when the method was started from it,
        // so Invoke simply runs the delegate at once.
        Dispatcher.Invoke(() => RenderResults());
    }

    /// <summary>
    /// 获取目录总大小（字节），递归计算所有子目录
    /// </summary>
    private long GetDirectorySize(string path)
    {
        long size = 0;
        try
        {
            if (!Directory.Exists(path)) return 0;

            // Adds up file lengths recursively. A file whose length cannot be read adds nothing. A
            // folder that cannot be listed stops the count at that point but keeps what was
            // already added.
            foreach (var file in Directory.EnumerateFiles(path))
            {
                try { size += new FileInfo(file).Length; }
                catch { }
            }
            foreach (var dir in Directory.EnumerateDirectories(path))
            {
                size += GetDirectorySize(dir);
            }
        }
        catch { }
        return size;
    }

    /// <summary>
    /// 扫描微信子目录并添加到结果列表
    /// </summary>
    private static void ScanWeChatSubDir(List<WeChatCleanItem> items, string userDir, string subDirName, string label, string description, string category)
    {
        // Only the FileStorage-nested location is checked here. A missing or empty folder adds no
        // item.
        var dirPath = Path.Combine(userDir, "FileStorage", subDirName);
        if (!Directory.Exists(dirPath)) return;
        var size = GetDirectorySizeStatic(dirPath);
        if (size <= 0) return;
        items.Add(new WeChatCleanItem
        {
            Label = label,
            Description = description,
            SizeBytes = size,
            Category = category,
            DirectoryPath = dirPath
        });
    }

    /// <summary>
    /// 静态版获取目录大小（线程安全）
    /// </summary>
    private static long GetDirectorySizeStatic(string path)
    {
        long size = 0;
        try
        {
            if (!Directory.Exists(path)) return 0;
            // Static, so the worker thread needs no page instance. For example, a folder with
            // files of 100 and 200 bytes and a subfolder holding 50 bytes returns 350.
            foreach (var file in Directory.EnumerateFiles(path))
            {
                try { size += new FileInfo(file).Length; }
                catch { }
            }
            foreach (var dir in Directory.EnumerateDirectories(path))
            {
                size += GetDirectorySizeStatic(dir);
            }
        }
        catch { }
        return size;
    }

    private void RenderResults()
    {
        // Rebuilds every card from _scanItems, so each checkbox shows the item's current IsChecked
        // value.
        _resultsPanel.Children.Clear();

        if (_scanItems.Count == 0)
        {
            _emptyState.Visibility = Visibility.Visible;
            _resultsScrollViewer.Visibility = Visibility.Collapsed;
            _totalSizeText.Text = LocalizedStrings.Get("Common_CacheNotFound");
            _totalCacheSizeText.Text = "0";
            _totalCacheUnitText.Text = "MB";
            _fileSizeText.Text = "0 MB";
            _imageSizeText.Text = "0 MB";
            _videoSizeText.Text = "0 MB";
            _otherSizeText.Text = "0 MB";
            _cleanButton.IsEnabled = false;
            return;
        }

        _emptyState.Visibility = Visibility.Collapsed;
        _resultsScrollViewer.Visibility = Visibility.Visible;

        // Starting from an empty string means the first item always gets a header, unless its
        // Category is itself empty.
        string currentCategory = "";
        foreach (var item in _scanItems)
        {
            if (item.Category != currentCategory)
            {
                currentCategory = item.Category;
                var header = new TextBlock
                {
                    Text = currentCategory,
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CA3AF")),
                    Margin = new Thickness(0, 8, 0, 6)
                };
                _resultsPanel.Children.Add(header);
            }

            // Result card
            var card = CreateResultCard(item);
            _resultsPanel.Children.Add(card);
        }

        // UpdateSummary covers all scanned items, while UpdateTotalSize covers only the checked
        // ones and also sets the clean button state.
        UpdateSummary();
        UpdateTotalSize();
    }

    private Border CreateResultCard(WeChatCleanItem item)
    {
        // Both the card and its checkbox carry the item in Tag, and ItemCheck_Changed reads it
        // back from the checkbox.
        var card = new Border
        {
            CornerRadius = new CornerRadius(12),
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
            Margin = new Thickness(0, 0, 0, 6),
            Padding = new Thickness(0),
            Height = 60,
            Tag = item,
            Effect = new DropShadowEffect()
            {
                BlurRadius = 4,
                ShadowDepth = 1,
                Color = (Color)ColorConverter.ConvertFromString("#E5E7EB"),
                Opacity = 0.4
            }
        };

        var grid = new Grid { Margin = new Thickness(12, 0, 12, 0) };
        // Three columns: a fixed 32-pixel column for the checkbox, a star-sized text column that
        // takes the remaining width, and an auto-sized column for the size pill.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Checkbox
        var checkBox = new CheckBox
        {
            IsChecked = item.IsChecked,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Tag = item
        };
        // Both events go to one handler, which reads IsChecked rather than which event fired.
        checkBox.Checked += ItemCheck_Changed;
        checkBox.Unchecked += ItemCheck_Changed;
        Grid.SetColumn(checkBox, 0);

        // Info
        var infoPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
        infoPanel.Children.Add(new TextBlock
        {
            Text = item.Label,
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F2937")),
            Margin = new Thickness(0, 0, 0, 2)
        });
        infoPanel.Children.Add(new TextBlock
        {
            Text = item.Description,
            FontSize = 11,
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CA3AF"))
        });
        Grid.SetColumn(infoPanel, 1);

        grid.Children.Add(checkBox);
        grid.Children.Add(infoPanel);

        // Size pill on right
        if (item.SizeBytes > 0)
        {
            // The pill is added only for positive sizes. Items from the scan always have one,
            // because zero-size folders are never added.
            var sizePill = new Border
            {
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBEAFE")),
                Padding = new Thickness(10, 4, 10, 4),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = item.FormattedSize,
                    FontSize = 13,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#21A1FF"))
                }
            };
            Grid.SetColumn(sizePill, 2);
            grid.Children.Add(sizePill);
        }

        card.Child = grid;
        return card;
    }

    private void ItemCheck_Changed(object sender, RoutedEventArgs e)
    {
        var checkBox = sender as CheckBox;
        if (checkBox?.Tag is WeChatCleanItem item)
        {
            // Only the item, the totals, the select-all box and the button are updated. The card
            // list is not rebuilt.
            item.IsChecked = checkBox.IsChecked == true;
            UpdateTotalSize();
            UpdateSelectAllState();
            UpdateCleanButtonState();
        }
    }

    private void SelectAll_Changed(object sender, RoutedEventArgs e)
    {
        // An indeterminate (null) state changes no item but still triggers a re-render.
        bool? isChecked = _selectAllCheckBox.IsChecked;
        if (isChecked == true)
        {
            foreach (var item in _scanItems)
                item.IsChecked = true;
        }
        else if (isChecked == false)
        {
            foreach (var item in _scanItems)
                item.IsChecked = false;
        }
        // Re-rendering creates new checkboxes, which pick up the IsChecked values set above.
        RenderResults();
    }

    private void UpdateSelectAllState()
    {
        // With three items of which one is checked, neither All holds, so the box becomes
        // indeterminate. With an empty list both calls return true, so allChecked wins and the box
        // shows as checked.
        bool allChecked = _scanItems.All(i => i.IsChecked);
        bool noneChecked = _scanItems.All(i => !i.IsChecked);
        _selectAllCheckBox.IsChecked = allChecked ? true : (noneChecked ? false : null);
    }

    private void UpdateTotalSize()
    {
        // For example, checked items totalling 1,572,864,000 bytes give 1500 MB. That is at least
        // 1024, so the GB format receives 1500 / 1024 ≈ 1.46.
        long totalBytes = _scanItems.Where(i => i.IsChecked).Sum(i => i.SizeBytes);
        double totalMB = totalBytes / (1024.0 * 1024.0);
        if (totalMB >= 1024)
            _totalSizeText.Text = LocalizedStrings.Format("Common_TotalValueGB", totalMB / 1024.0);
        else
            _totalSizeText.Text = LocalizedStrings.Format("Common_TotalValueMB", totalMB);
        // The button caption always uses the MB value, even when the total text above has switched
        // to GB.
        _cleanButtonText.Text = totalBytes > 0 ? LocalizedStrings.Format("Common_CleanNowValueMB", totalMB) : LocalizedStrings.Get("Common_CleanUpNow");
        UpdateCleanButtonState();
    }

    private void UpdateCleanButtonState()
    {
        bool hasSelection = _scanItems.Any(i => i.IsChecked);
        _cleanButton.IsEnabled = hasSelection;
    }

    private void UpdateSummary()
    {
        // Sums every scanned item, checked or not.
        double totalMB = _scanItems.Sum(i => i.SizeBytes) / (1024.0 * 1024.0);
        if (totalMB >= 1024)
        {
            _totalCacheSizeText.Text = $"{totalMB / 1024.0:F1}";
            _totalCacheUnitText.Text = "GB";
        }
        else
        {
            _totalCacheSizeText.Text = $"{totalMB:F1}";
            _totalCacheUnitText.Text = "MB";
        }

        // Categories are compared with the localized strings. An item whose Category matches none
        // of the four strings counts toward the overall total but toward no tile.
        long fileBytes = _scanItems.Where(i => i.Category == LocalizedStrings.Get("Common_ChatFile")).Sum(i => i.SizeBytes);
        long imageBytes = _scanItems.Where(i => i.Category == LocalizedStrings.Get("Common_ImageCache")).Sum(i => i.SizeBytes);
        long videoBytes = _scanItems.Where(i => i.Category == LocalizedStrings.Get("Common_VideoCache")).Sum(i => i.SizeBytes);
        long otherBytes = _scanItems.Where(i => i.Category == LocalizedStrings.Get("Common_OtherCaches")).Sum(i => i.SizeBytes);

        _fileSizeText.Text = FormatSize(fileBytes);
        _imageSizeText.Text = FormatSize(imageBytes);
        _videoSizeText.Text = FormatSize(videoBytes);
        _otherSizeText.Text = FormatSize(otherBytes);
    }

    private string FormatSize(long bytes)
    {
        // For example, 1,536 bytes gives "1.5 KB" and 5,242,880 gives "5.0 MB". Zero or a negative
        // value gives "0 MB" rather than "0 B".
        if (bytes <= 0) return "0 MB";
        if (bytes >= 1024L * 1024 * 1024)
            return $"{bytes / (1024.0 * 1024 * 1024):F1} GB";
        if (bytes >= 1024 * 1024)
            return $"{bytes / (1024.0 * 1024):F1} MB";
        if (bytes >= 1024)
            return $"{bytes / 1024.0:F1} KB";
        return $"{bytes} B";
    }

    private async void CleanButton_Click(object sender, RoutedEventArgs e)
    {
        // The checked items are fixed here, so what gets deleted is decided before the
        // confirmation dialog appears.
        var checkedItems = _scanItems.Where(i => i.IsChecked).ToList();
        if (checkedItems.Count == 0)
        {
            CustomDialogWindow.ShowDialog(LocalizedStrings.Get("Common_Hint"), LocalizedStrings.Get("Common_PleaseSelectTheItemsYouWantToCleanFirst"), DialogIcon.Info, false);
            return;
        }

        string msg = LocalizedStrings.Format("WeChatCleanPage_AreYouSureYouWantToClearTheWeChatCacheOfValueItems", checkedItems.Count);
        double totalMB = checkedItems.Sum(i => i.SizeBytes) / (1024.0 * 1024.0);
        if (totalMB >= 1024)
            msg += LocalizedStrings.Format("Common_ApproximatelyValueGBOfSpaceWillBeFreed", totalMB / 1024.0);
        else
            msg += LocalizedStrings.Format("Common_ApproximatelyValueMBOfSpaceWillBeFreed", totalMB);

        // Only an explicit true goes on; false or null ends the click without cleaning.
        if (CustomDialogWindow.ShowDialog(LocalizedStrings.Get("Common_ConfirmCleanup"), msg, DialogIcon.Question) != true)
            return;

        // Show progress overlay
        _progressOverlay.Visibility = Visibility.Visible;
        _cleanProgress.Value = 0;
        _cleanProgressText.Text = LocalizedStrings.Get("WeChatCleanPage_CleaningWeChatCache");

        _cancellationTokenSource = new CancellationTokenSource();
        var token = _cancellationTokenSource.Token;

        try
        {
            // The source was created just above, so CancelButton_Click can stop this run until the
            // finally block clears it.
            await CleanWeChatCacheAsync(checkedItems, token);
        }
        catch (OperationCanceledException)
        {
            // On cancellation the canceled message stays visible for one second before the overlay
            // hides.
            _cleanProgressText.Text = LocalizedStrings.Get("Common_CleanupCanceled");
            await Task.Delay(1000);
        }
        finally
        {
            _progressOverlay.Visibility = Visibility.Hidden;
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            // The rescan runs after success, after cancellation, and after any other exception, so
            // the list shows what is actually left on disk.
            await ScanWeChatCacheAsync();
        }
    }

    private async Task CleanWeChatCacheAsync(List<WeChatCleanItem> checkedItems, CancellationToken token)
    {
        int cleanedFiles = 0;
        int skippedFiles = 0;
        long totalCleanedBytes = 0;
        // The loop covers 0 to 90 percent and leaves the last 10 for the completion step. With 4
        // items it advances 22.5 per item, and truncation shows 22, 45, 67 and 90. The count is
        // non-zero because the caller returns early when nothing is checked.
        double progressPerItem = 90.0 / checkedItems.Count;
        double currentProgress = 0;

        // The counters are captured by the lambda and passed by ref, so the totals add up across
        // all items on the worker thread.
        await Task.Run(() =>
        {
            foreach (var item in checkedItems)
            {
                token.ThrowIfCancellationRequested();

                // Dispatcher.Invoke blocks the worker until the UI thread has applied the text.
                Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Format("Common_CleaningValue", item.Label));

                // 直接清除该缓存项的目录内容
                if (!string.IsNullOrEmpty(item.DirectoryPath) && Directory.Exists(item.DirectoryPath))
                {
                    // Only the folder's contents are removed; the cached DirectoryPath itself is
                    // kept.
                    DeleteDirectoryContents(item.DirectoryPath, token, ref cleanedFiles, ref skippedFiles, ref totalCleanedBytes);
                }

                currentProgress += progressPerItem;
                Dispatcher.Invoke(() => _cleanProgress.Value = (int)currentProgress);
            }
        }, token);

        // Catches a cancel that arrives after the last item. The completion message is then
        // skipped, and the caller shows the canceled text instead.
        token.ThrowIfCancellationRequested();

        Dispatcher.Invoke(() =>
        {
            _cleanProgress.Value = 100;
            double cleanedMB = totalCleanedBytes / (1024.0 * 1024.0);
            if (cleanedMB >= 1024)
                _cleanProgressText.Text = LocalizedStrings.Format("Common_CleanupCompletedFreeValueGB", cleanedMB / 1024.0);
            else
                _cleanProgressText.Text = LocalizedStrings.Format("Common_CleanupCompletedFreeValueMB", cleanedMB);
        });

        // Keeps the 100 percent message on screen for 1.5 seconds before the result dialog opens.
        await Task.Delay(1500);

        Dispatcher.Invoke(() =>
        {
            double cleanedMB = totalCleanedBytes / (1024.0 * 1024.0);
            string resultMsg = LocalizedStrings.Format("WeChatCleanPage_WeChatCacheCleaningCompletedValueFilesCleaned", cleanedFiles);
            if (cleanedMB >= 1024)
                resultMsg += LocalizedStrings.Format("Common_ATotalOfValueGBOfSpaceWasReleased", cleanedMB / 1024.0);
            else
                resultMsg += LocalizedStrings.Format("Common_ATotalOfValueMBOfSpaceIsReleased", cleanedMB);
            // The skipped-files note is added only when at least one delete failed with an access
            // or I/O error.
            if (skippedFiles > 0)
                resultMsg += LocalizedStrings.Format("Common_ValueFilesCannotBeCleanedBecauseTheyAreOccupied", skippedFiles);

            CustomDialogWindow.ShowDialog(LocalizedStrings.Get("Common_CleanResults"), resultMsg, DialogIcon.Info, false);
        });
    }

    /// <summary>
    /// 递归删除目录内容但保留目录本身（清理缓存用）
    /// </summary>
    private void DeleteDirectoryContents(string path, CancellationToken token,
        ref int cleanedFiles, ref int skippedFiles, ref long totalCleanedBytes)
    {
        try
        {
            // Deletes the files first, then recurses into each subfolder and removes it only if it
            // ended up empty. Folders that still hold undeletable files remain, and the path
            // passed in is never removed.
            if (!Directory.Exists(path)) return;

            // 删除所有文件
            foreach (var file in Directory.EnumerateFiles(path))
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    // The length is read before the delete because the file no longer exists
                    // afterwards. A file that fails to delete adds neither bytes nor a count.
                    var fileInfo = new FileInfo(file);
                    long fileSize = fileInfo.Length;
                    File.Delete(file);
                    totalCleanedBytes += fileSize;
                    cleanedFiles++;
                }
                catch (UnauthorizedAccessException)
                {
                    // Access-denied and in-use errors count as skipped, while any other error is
                    // ignored without being counted.
                    skippedFiles++;
                }
                catch (IOException)
                {
                    skippedFiles++;
                }
                catch { }
            }

            // 递归处理子目录
            foreach (var subDir in Directory.EnumerateDirectories(path))
            {
                // This method's outer catch also absorbs the OperationCanceledException thrown
                // here. A cancel therefore ends the walk of this tree quietly, and the
                // cancellation surfaces at the next token check in CleanWeChatCacheAsync.
                token.ThrowIfCancellationRequested();
                DeleteDirectoryContents(subDir, token, ref cleanedFiles, ref skippedFiles, ref totalCleanedBytes);
                try
                {
                    if (Directory.Exists(subDir) && !Directory.EnumerateFileSystemEntries(subDir).Any())
                        Directory.Delete(subDir);
                }
                catch { }
            }
        }
        catch { }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing when no clean is running, because the source is null then.
        _cancellationTokenSource?.Cancel();
    }
}
