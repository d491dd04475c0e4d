/*
 * Drives a disk-cleanup page. On construction it starts three loads: the headline cleanable size,
 * usage of fixed drives, and six per-category card totals. The clean button scans fixed temp and
 * cache locations on the thread pool and deletes what passes CanDeleteFile. Clicking a card
 * instead opens a drawer whose loader fills _slideItems, and ExecuteSlideCleanAsync deletes the
 * picked items or launches their uninstallers. Both flows share one cancellation source and one
 * progress overlay, and _currentSlideType ties a drawer's load, clean and card refresh together.
 * Card and headline texts are parsed back into bytes so the freed amount can be subtracted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Controls.Drawers;
using QuaroTia.WPF.Windows;

namespace QuaroTia.WPF.Pages;

/// <summary>
/// 清理页面
/// </summary>
public partial class CleanPage : Page
{
    /// <summary>
    /// Shared by the main clean button flow and the drawer clean flow. Whichever flow is running
    /// creates it, disposes it in its own cleanup and sets it back to null, so CancelButton_Click
    /// does nothing when no clean is in progress.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Items published by the most recent drawer load. A loader writes it on the UI thread only
    /// while _currentSlideType still names its own category, and OpenCleanDrawerAsync hands this
    /// list to the drawer after awaiting the load.
    /// </summary>
    private List<SlideCleanItem> _slideItems = [];
    /// <summary>
    /// Category tag of the open drawer: "DiskC", "Common", "LargeFile" or "SoftwareUninstall". It
    /// decides which loader may publish into _slideItems, and ExecuteSlideCleanAsync reads it to
    /// pick the uninstall branch, the .bak age, the extra system steps and the card to refresh.
    /// </summary>
    private string _currentSlideType = "";

    public CleanPage()
    {
        InitializeComponent();
        // The button stays disabled until LoadCleanableSizeAsync finishes, whether the calculation
        // succeeds or fails, so the main clean cannot start before a headline figure or failure
        // text is shown.
        _cleanButton.IsEnabled = false;
        // The three loads start without being awaited, so the constructor returns at once. Each
        // sets its own controls, and the file-system work of the first and third runs on the
        // thread pool.
        _ = LoadCleanableSizeAsync();
        _ = LoadDiskSpaceInfoAsync();
        _ = LoadSpecialCleanItemsAsync();
    }

    /// <summary>
    /// Shows a scanning placeholder and clears the unit, computes the cleanable total in megabytes
    /// on a pool thread, then shows it. The await resumes on the page's dispatcher because the call
    /// starts from the UI thread, so the text boxes are written from the UI thread.
    /// </summary>
    private async Task LoadCleanableSizeAsync()
    {
        try
        {
            _cleanableSizeText.Text = LocalizedStrings.Get("Common_Scanning");
            _cleanableSizeUnit.Text = "";

            var sizeInMb = await CalculateCleanableSizeAsync();
            UpdateCleanableSizeDisplay(sizeInMb);
            _cleanButton.IsEnabled = true;
        }
        catch (Exception)
        {
            // On failure the placeholder becomes a failure text and the clean button is still
            // enabled, so the main clean stays usable without a figure.
            _cleanableSizeText.Text = LocalizedStrings.Get("CleanPage_CalculationFailed");
            _cleanableSizeUnit.Text = "";
            _cleanButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Picks the unit from megabytes: 1536 MB divides to 1.5 and shows "1.5" with "GB", while 900
    /// MB shows "900.0" with "MB". Number and unit go to two separate controls, which
    /// ScanAndCleanAsync later joins again for ParseSize.
    /// </summary>
    private void UpdateCleanableSizeDisplay(double sizeInMb)
    {
        if (sizeInMb >= 1024)
        {
            var sizeInGb = sizeInMb / 1024;
            _cleanableSizeText.Text = sizeInGb.ToString("F1");
            _cleanableSizeUnit.Text = "GB";
        }
        else
        {
            _cleanableSizeText.Text = sizeInMb.ToString("F1");
            _cleanableSizeUnit.Text = "MB";
        }
    }

    /// <summary>
    /// 加载磁盘空间信息
    /// </summary>
    private async Task LoadDiskSpaceInfoAsync()
    {
        try
        {
            // This method contains no await, so it runs to completion on the calling thread before
            // its task is returned. Only drives that are ready and fixed are summed, so removable,
            // network and not-ready drives are left out; two fixed drives of 500 GB each report
            // 1000 GB total.
            var drives = DriveInfo.GetDrives();
            long totalUsed = 0;
            long totalSpace = 0;

            foreach (var drive in drives)
            {
                if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                {
                    // Used space is total size minus the space available to the current user, so
                    // any per-user quota shortfall shows up as used.
                    totalUsed += drive.TotalSize - drive.AvailableFreeSpace;
                    totalSpace += drive.TotalSize;
                }
            }

            // 格式化显示
            _usedSpaceText.Text = FormatSize(totalUsed);
            _totalSpaceText.Text = FormatSize(totalSpace);

            // 设置进度条
            if (totalSpace > 0)
            {
                // Percentage of used bytes, for example 300 GB used of 1000 GB sets 30. With no
                // fixed drive found the bar keeps its previous value and no division by zero
                // occurs.
                _spaceProgress.Value = (totalUsed / (double)totalSpace) * 100;
            }
        }
        catch (Exception)
        {
            _usedSpaceText.Text = LocalizedStrings.Get("CleanPage_FailedToObtain");
            _totalSpaceText.Text = "";
        }
    }

    /// <summary>
    /// 格式化文件大小
    /// </summary>
    private string FormatSize(long bytes)
    {
        // Picks the largest unit the value reaches and prints one decimal: 1,610,612,736 bytes
        // gives "1.5 GB", 1536 gives "1.5 KB", 500 gives "500 B". The interpolation formats with
        // the current culture, so the decimal mark may be a comma; ParseSize reads it back with
        // the same culture.
        if (bytes >= 1024L * 1024 * 1024) // GB
        {
            return $"{bytes / (1024.0 * 1024 * 1024):F1} GB";
        }
        else if (bytes >= 1024 * 1024) // MB
        {
            return $"{bytes / (1024.0 * 1024):F1} MB";
        }
        else if (bytes >= 1024) // KB
        {
            return $"{bytes / 1024.0:F1} KB";
        }
        else
        {
            return $"{bytes} B";
        }
    }

    /// <summary>
    /// 解析文件大小字符串为字节数
    /// </summary>
    private long ParseSize(string text)
    {
        // Reverses FormatSize. For "1.5 GB" the match is "1.5" (length 3), the remaining " GB"
        // trims to "GB", and the result is 1.5 × 1024³ = 1,610,612,736. The unit is taken as
        // everything after the first match.Length characters, so only text whose number comes
        // first, as FormatSize writes it, is read correctly. Text with no digit, such as a
        // placeholder or a failure message, yields 0, and any parse exception also yields 0.
        try
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;

            // 去除空格
            text = text.Trim();

            // 提取数字部分（FormatSize 按当前区域格式化，小数点可能是逗号）
            var match = System.Text.RegularExpressions.Regex.Match(text, @"[\d.,]+");
            if (!match.Success)
                return 0;

            // Parsed with the current culture to match FormatSize output. Because that output was
            // rounded to one decimal, the byte count is approximate: 1.54 GB shown as "1.5 GB"
            // comes back as 1.5 GB.
            double value = double.Parse(match.Value, System.Globalization.CultureInfo.CurrentCulture);

            // 获取单位部分
            string unit = text.Substring(match.Length).Trim().ToUpperInvariant();

            // An unknown unit falls through to bytes, the same as "B" or no unit at all.
            return unit switch
            {
                "GB" => (long)(value * 1024 * 1024 * 1024),
                "MB" => (long)(value * 1024 * 1024),
                "KB" => (long)(value * 1024),
                "B" or "" => (long)value,
                _ => (long)value // 默认按字节处理
            };
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// 加载系统垃圾桶、通用垃圾和大文件城市清理项
    /// </summary>
    private async Task LoadSpecialCleanItemsAsync()
    {
        // Computes all six card totals one after another on a single pool task, then writes them
        // in one dispatcher call, so no card updates until the slowest total is done. Each
        // Calculate method catches its own errors and returns what it summed, so a failing
        // category shows a smaller figure instead of stopping the others.
        try
        {
            await Task.Run(() =>
            {
                var diskCSpace = CalculateDiskCCleanSize();
                var commonSpace = CalculateCommonCleanSize();
                var largeFileSpace = CalculateLargeFilesSize();
                var uninstallSpace = CalculateUninstallSize();
                var wechatSpace = CalculateWeChatCleanSize();
                var qqSpace = CalculateQQCleanSize();

                // The Calculate calls ran on the pool thread, so the control writes must be
                // marshalled to the UI thread here.
                Dispatcher.Invoke(() =>
                {
                    _diskCCleanText.Text = FormatSize(diskCSpace);
                    _commonCleanText.Text = FormatSize(commonSpace);
                    _largeFileCleanText.Text = FormatSize(largeFileSpace);
                    _uninstallCleanText.Text = FormatSize(uninstallSpace);
                    _wechatCleanText.Text = FormatSize(wechatSpace);
                    _qqCleanText.Text = FormatSize(qqSpace);
                });
            });

            // 启动后台预扫描微信数据（仅首次）
            WeChatCleanPage.PreScanAsync();
        }
        catch (Exception)
        {
            // 失败时保持"--"
        }
    }

    /// <summary>
    /// 计算系统垃圾桶清理可释放的空间
    /// </summary>
    private long CalculateDiskCCleanSize()
    {
        // Sums the same folder, pattern and age list that LoadDiskCSlideDataAsync shows as drawer
        // rows, so the card and those rows come from the same file rules. Each entry is listed at
        // top level only through GetFilesToDeleteForSlide, which also drops files CanDeleteFile
        // rejects. An age of 0 takes every file written before now; 7 takes files last written
        // more than seven days ago.
        long size = 0;

        try
        {
            // 获取磁盘C:的Windows目录
            string windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string tempDir = Path.GetTempPath();
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Windows临时文件
            var windowsTempDirs = new List<(string Dir, string Pattern, int DaysOld)>
            {
                (Path.Combine(windowsDir, "Temp"), "*.*", 0),
                (Path.Combine(windowsDir, "SoftwareDistribution", "Download"), "*.*", 0),
                (Path.Combine(windowsDir, "Prefetch"), "*.pf", 7),
                (Path.Combine(windowsDir, "System32", "LogFiles"), "*.*", 30),
                (Path.Combine(windowsDir, "System32", "catroot2"), "*.*", 0),
                (tempDir, "*.tmp", 0),
                (tempDir, "*.log", 7),
                (tempDir, "*.bak", 7),
                (tempDir, "*.old", 7),
                (localAppData, "*.log", 30)
            };

            // Every step has its own catch, so an unreadable folder or a file that vanishes
            // between listing and sizing only leaves its own bytes out of the total.
            foreach (var (dir, pattern, daysOld) in windowsTempDirs)
            {
                try
                {
                    if (Directory.Exists(dir))
                    {
                        var files = GetFilesToDeleteForSlide(dir, pattern, daysOld);
                        foreach (var file in files)
                        {
                            try
                            {
                                size += new FileInfo(file).Length;
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
        }
        catch { }

        return size;
    }

    /// <summary>
    /// 计算通用垃圾清理可释放的空间
    /// </summary>
    private long CalculateCommonCleanSize()
    {
        // Mirrors the rows of LoadCommonSlideDataAsync, except that the browser profiles row is
        // replaced below by each profile's cache2 folder searched recursively.
        long size = 0;
        // Several targets share files (the temp folder's own files and its .tmp/.bak/.log/.old
        // files, the internet cache named twice), so each file is counted once.
        var counted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        try
        {
            // 获取用户目录
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string tempDir = Path.GetTempPath();
            string downloadsDir = Path.Combine(userProfile, "Downloads");

            // 用户目录临时目录
            var userTempDirs = new List<(string Dir, string Pattern, int DaysOld, SearchOption SearchOpt)>
            {
                // 用户临时文件
                (tempDir, "*.*", 0, SearchOption.TopDirectoryOnly),

                // 浏览器缓存 - IE/Edge
                (Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", 0, SearchOption.TopDirectoryOnly),
                (Path.Combine(localAppData, "Microsoft", "Windows", "INetCache"), "*.*", 0, SearchOption.TopDirectoryOnly),
                (Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache"), "*.*", 0, SearchOption.TopDirectoryOnly),
                (Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache"), "*.*", 0, SearchOption.TopDirectoryOnly),
                (Path.Combine(localAppData, "Microsoft", "Windows", "Media Player"), "*.*", 30, SearchOption.TopDirectoryOnly),

                // 最近文件历史记录
                (Path.Combine(appData, "Microsoft", "Windows", "Recent"), "*.*", 30, SearchOption.TopDirectoryOnly),

                // 临时文件
                (tempDir, "*.tmp", 0, SearchOption.TopDirectoryOnly),
                (tempDir, "*.bak", 30, SearchOption.TopDirectoryOnly),
                (tempDir, "*.log", 7, SearchOption.TopDirectoryOnly),
                (tempDir, "*.old", 7, SearchOption.TopDirectoryOnly),

                // 应用程序日志
                (localAppData, "*.log", 30, SearchOption.TopDirectoryOnly),

                // 下载目录临时文件
                (downloadsDir, "*.tmp", 0, SearchOption.TopDirectoryOnly)
            };

            foreach (var (dir, pattern, daysOld, searchOpt) in userTempDirs)
            {
                try
                {
                    if (Directory.Exists(dir))
                    {
                        var files = GetFilesToDeleteForSlideRecursive(dir, pattern, daysOld, searchOpt);
                        foreach (var file in files)
                        {
                            try
                            {
                                // HashSet.Add returns false for a path already seen, compared
                                // without case, so a file matched by both the temp "*.*" entry and
                                // the "*.tmp" entry adds its length only once.
                                if (counted.Add(file))
                                    size += new FileInfo(file).Length;
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }

            // Firefox缓存特殊处理（多配置文件）
            var firefoxPath = Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles");
            // Each profile folder's cache2 subfolder is listed recursively with no age limit, and
            // its files pass through the same set so none is counted twice.
            if (Directory.Exists(firefoxPath))
            {
                try
                {
                    var profiles = Directory.GetDirectories(firefoxPath);
                    foreach (var profile in profiles)
                    {
                        var cachePath = Path.Combine(profile, "cache2");
                        if (Directory.Exists(cachePath))
                        {
                            var files = GetFilesToDeleteForSlideRecursive(cachePath, "*.*", 0, SearchOption.AllDirectories);
                            foreach (var file in files)
                            {
                                try { if (counted.Add(file)) size += new FileInfo(file).Length; } catch { }
                            }
                        }
                    }
                }
                catch { }
            }
        }
        catch { }

        return size;
    }

    /// <summary>
    /// 计算大文件清理可释放的空间
    /// </summary>
    private long CalculateLargeFilesSize()
    {
        // Walks six user folders recursively and sums every file of at least 100 MiB (104,857,600
        // bytes) that lacks the System attribute. Unlike the other totals it does not call
        // CanDeleteFile, so open or read-only files are included. LoadLargeFileSlideDataAsync
        // applies the same size and attribute rules when building its rows.
        long totalBytes = 0;

        try
        {
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            var scanDirs = new List<string>
            {
                Path.Combine(userProfile, "Downloads"),
                Path.Combine(userProfile, "Desktop"),
                Path.Combine(userProfile, "Documents"),
                Path.Combine(userProfile, "Videos"),
                Path.Combine(userProfile, "Pictures"),
                Path.Combine(userProfile, "Music"),
            };

            foreach (var dir in scanDirs)
            {
                try
                {
                    if (!Directory.Exists(dir))
                        continue;

                    // ListOptions makes an unlistable subfolder get skipped instead of ending the
                    // walk of the whole folder.
                    var files = Directory.EnumerateFiles(dir, "*.*", ListOptions(SearchOption.AllDirectories));
                    foreach (var filePath in files)
                    {
                        try
                        {
                            var fileInfo = new FileInfo(filePath);
                            if (fileInfo.Length < 100L * 1024 * 1024)
                                continue;
                            if (fileInfo.Attributes.HasFlag(FileAttributes.System))
                                continue;

                            totalBytes += fileInfo.Length;
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }
        catch { }

        return totalBytes;
    }

    /// <summary>
    /// 计算软件卸载清理可释放的空间
    /// </summary>
    private long CalculateUninstallSize()
    {
        // Adds the EstimatedSize value of every uninstall registry entry that has a display name,
        // under both registry paths below. Entries whose EstimatedSize is missing or not an int
        // add nothing.
        long size = 0;

        try
        {
            // 读取注册表中的软件列表
            string[] registryPaths = {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            foreach (var path in registryPaths)
            {
                try
                {
                    using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                    if (key == null) continue;

                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        try
                        {
                            using var subKey = key.OpenSubKey(subKeyName);
                            if (subKey == null) continue;

                            var displayName = subKey.GetValue("DisplayName") as string;
                            if (displayName == null || string.IsNullOrEmpty(displayName))
                                continue;

                            // 获取安装位置大小（如果可用）
                            var installSize = subKey.GetValue("EstimatedSize");
                            if (installSize is int sizeKB)
                            {
                                // The value is in kilobytes; multiplying by 1024L keeps the
                                // product in long, so 3,000,000 KB becomes 3,072,000,000 bytes
                                // instead of overflowing an int.
                                size += sizeKB * 1024L; // 转换为字节
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }
        catch { }

        return size;
    }

    /// <summary>
    /// 计算微信清理可释放的空间
    /// </summary>
    private long CalculateWeChatCleanSize()
    {
        // Sums three groups of folders returned by the path helper: the listed cache subfolders
        // under every user folder of each data directory, three fixed subfolders under each
        // app-data path, and each local-app-data path in full. Sizes come from
        // GetDirectorySizeForWeChat, which counts every file regardless of age or lock state.
        long size = 0;

        try
        {
            // 方式1：扫描微信数据目录下的缓存子目录
            var dataPaths = Utils.WeChatPathHelper.GetWeChatDataDirectories();
            var cacheSubDirs = Utils.WeChatPathHelper.GetWeChatCacheSubDirectories();

            foreach (var basePath in dataPaths)
            {
                if (!Directory.Exists(basePath)) continue;
                try
                {
                    // Each child of a data directory is treated as a user folder, and every cache
                    // subfolder name is tried inside each of them; missing combinations add
                    // nothing.
                    var userDirs = Directory.GetDirectories(basePath);
                    foreach (var userDir in userDirs)
                    {
                        try
                        {
                            foreach (var subDir in cacheSubDirs)
                            {
                                try
                                {
                                    var fullPath = Path.Combine(userDir, subDir);
                                    if (Directory.Exists(fullPath))
                                    {
                                        size += GetDirectorySizeForWeChat(fullPath);
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }

            // 方式2：从APPDATA路径补充扫描
            foreach (var appData in Utils.WeChatPathHelper.GetWeChatAllAppDataPaths())
            {
                if (!Directory.Exists(appData)) continue;
                foreach (var sub in new[] { Path.Combine(appData, "XPlugin", "Plugins"), Path.Combine(appData, "radium"), Path.Combine(appData, "log") })
                {
                    try
                    {
                        if (Directory.Exists(sub))
                        {
                            size += GetDirectorySizeForWeChat(sub);
                        }
                    }
                    catch (Exception) { }
                }
            }

            // 方式3：LOCALAPPDATA其它子文件夹
            foreach (var localApp in Utils.WeChatPathHelper.GetWeChatAllLocalAppDataPaths())
            {
                if (!Directory.Exists(localApp)) continue;
                try
                {
                    size += GetDirectorySizeForWeChat(localApp);
                }
                catch (Exception) { }
            }

        }
        catch (Exception) { }

        return size;
    }

    /// <summary>
    /// 计算QQ清理可释放的空间
    /// </summary>
    private long CalculateQQCleanSize()
    {
        // For each data directory from the path helper, sums ten fixed subfolders in full with
        // GetDirectorySizeForWeChat. Missing folders add nothing, and a failure in one folder
        // drops only that folder.
        long size = 0;

        try
        {
            var qqDataPaths = Utils.QQPathHelper.GetQQDataDirectories();

            foreach (var basePath in qqDataPaths)
            {
                try
                {
                    if (!Directory.Exists(basePath)) continue;

                    // QQ 真实缓存目录名称
                    var qqCacheDirs = new[]
                    {
                        Path.Combine(basePath, "nt_qq", "nt_temp"),
                        Path.Combine(basePath, "nt_qq", "nt_data"),
                        Path.Combine(basePath, "Temp"),
                        Path.Combine(basePath, "STemp"),
                        Path.Combine(basePath, "Cache"),
                        Path.Combine(basePath, "FileRecv"),
                        Path.Combine(basePath, "Image"),
                        Path.Combine(basePath, "Video"),
                        Path.Combine(basePath, "CustomFace"),
                        Path.Combine(basePath, "Misc"),
                    };

                    foreach (var cachePath in qqCacheDirs)
                    {
                        try
                        {
                            if (Directory.Exists(cachePath))
                            {
                                size += GetDirectorySizeForWeChat(cachePath);
                            }
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }
            }
        }
        catch (Exception) { }

        return size;
    }

    /// <summary>
    /// 计算目录大小
    /// </summary>
    private long GetDirectorySizeForWeChat(string path)
    {
        // Recursively totals every file length under path with no age or deletability filter. A
        // file that cannot be sized is skipped; if listing a folder throws, the bytes summed so
        // far at that level are still returned, because size is declared outside the try.
        long size = 0;
        try
        {
            if (!Directory.Exists(path)) return 0;
            foreach (var file in Directory.EnumerateFiles(path))
            {
                try { size += new FileInfo(file).Length; } catch { }
            }
            foreach (var subDir in Directory.EnumerateDirectories(path))
            {
                // Each recursive call catches its own errors, so one unreadable subfolder
                // contributes only what it managed to sum without stopping its siblings.
                size += GetDirectorySizeForWeChat(subDir);
            }
        }
        catch { }
        return size;
    }

    /// <summary>
    /// 计算清理菜单中每个项目可释放的空间（单位：MB）
    /// </summary>
    private async Task<double> CalculateCleanableSizeAsync()
    {
        // Gathers candidate paths from the same locations the main clean button deletes, but
        // without cancellation, then sizes the set once on a pool thread and returns megabytes:
        // 52,428,800 bytes gives 50.0. GetFilesToDelete runs with its default recursive search
        // here.
        return await Task.Run(() =>
        {
            // The lists overlap (the temp folder's own files, its .tmp/.bak/.old files, logs under
            // LocalAppData), so each file is gathered once and sized once.
            var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // 临时文件
            string tempPath = Path.GetTempPath();
            // Age 0 sets the cutoff to now, so every file written before the scan qualifies.
            files.UnionWith(GetFilesToDelete(tempPath, "*.*", 0, CancellationToken.None));

            // 系统缓存 - IE缓存
            string iePath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            files.UnionWith(GetFilesToDelete(iePath, "*.*", 0, CancellationToken.None));

            // 浏览器缓存 - Chrome
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string chromePath = Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache");
            files.UnionWith(GetFilesToDelete(chromePath, "*.*", 0, CancellationToken.None));

            // 浏览器缓存 - Edge
            string edgePath = Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache");
            files.UnionWith(GetFilesToDelete(edgePath, "*.*", 0, CancellationToken.None));

            // 浏览器缓存 - Firefox
            string firefoxPath = Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles");
            if (Directory.Exists(firefoxPath))
            {
                var profiles = Directory.GetDirectories(firefoxPath);
                foreach (var profile in profiles)
                {
                    files.UnionWith(GetFilesToDelete(Path.Combine(profile, "cache2"), "*.*", 0, CancellationToken.None));
                }
            }

            // Windows系统分析 - Windows Update缓存
            string windowsUpdatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SoftwareDistribution", "Download");
            files.UnionWith(GetFilesToDelete(windowsUpdatePath, "*.*", 0, CancellationToken.None));

            // 缩略图缓存
            string thumbCachePath = Path.Combine(localAppData, "Microsoft", "Windows", "Explorer");
            // Only thumbnail database files are taken from this folder; everything else in it is
            // left out.
            files.UnionWith(GetFilesToDelete(thumbCachePath, "thumbcache_*.db", 0, CancellationToken.None));

            // 日志文件
            files.UnionWith(SearchOldFiles(localAppData, ".log", 7, CancellationToken.None));

            // 临时文件和备份文件
            files.UnionWith(SearchOldFiles(Path.GetTempPath(), ".tmp", 0, CancellationToken.None));
            files.UnionWith(SearchOldFiles(Path.GetTempPath(), ".bak", 7, CancellationToken.None));
            files.UnionWith(SearchOldFiles(Path.GetTempPath(), ".old", 7, CancellationToken.None));

            // CalculateFilesSize checks existence again, so a file removed since it was listed
            // adds nothing.
            long totalSize = CalculateFilesSize(files.ToList());

            // 转换为MB
            return totalSize / (1024.0 * 1024.0);
        });
    }

    /// <summary>
    /// 计算文件列表的总大小
    /// </summary>
    private long CalculateFilesSize(List<string> files)
    {
        // Sums lengths of files that still exist; a file that cannot be read is skipped instead of
        // failing the total, and an empty list gives 0.
        long totalSize = 0;
        foreach (var file in files)
        {
            try
            {
                if (File.Exists(file))
                {
                    var fileInfo = new FileInfo(file);
                    totalSize += fileInfo.Length;
                }
            }
            catch
            {
                // 忽略无法访问的文件
            }
        }
        return totalSize;
    }

    #region 垃圾清理

    /// <summary>
    /// 获取用户临时文件大小
    /// </summary>
    private long GetUserTempFilesSize()
    {
        // Totals the temp folder through GetDirectorySize, so only files CanDeleteFile accepts are
        // counted, at any age; any error yields 0.
        try
        {
            long totalBytes = 0;
            string tempPath = Path.GetTempPath();

            if (Directory.Exists(tempPath))
            {
                totalBytes += GetDirectorySize(tempPath);
            }

            return totalBytes;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// 获取用户缓存大小
    /// </summary>
    private long GetUserCacheSize()
    {
        // Adds the special InternetCache folder and the INetCache folder under local app data,
        // each sized by GetDirectorySize. An exception anywhere returns 0 for the whole sum.
        try
        {
            long totalBytes = 0;

            // Internet Explorer缓存
            var ieCachePath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            if (Directory.Exists(ieCachePath))
            {
                totalBytes += GetDirectorySize(ieCachePath);
            }

            // INetCache目录（所有用户）
            var inetCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                            "Microsoft", "Windows", "INetCache");
            if (Directory.Exists(inetCachePath))
            {
                totalBytes += GetDirectorySize(inetCachePath);
            }

            return totalBytes;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// 获取浏览器缓存大小
    /// </summary>
    private long GetBrowserCacheSize()
    {
        // Sizes the default-profile cache of two browsers and the cache2 folder of every profile
        // under the third browser's Profiles folder. An exception anywhere, such as listing
        // Profiles, discards the whole sum and returns 0.
        try
        {
            long totalBytes = 0;
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Chrome缓存
            var chromePath = Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache");
            if (Directory.Exists(chromePath))
            {
                totalBytes += GetDirectorySize(chromePath);
            }

            // Edge缓存
            var edgePath = Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache");
            if (Directory.Exists(edgePath))
            {
                totalBytes += GetDirectorySize(edgePath);
            }

            // Firefox缓存
            var firefoxPath = Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles");
            if (Directory.Exists(firefoxPath))
            {
                var profiles = Directory.GetDirectories(firefoxPath);
                foreach (var profile in profiles)
                {
                    var cachePath = Path.Combine(profile, "cache2");
                    if (Directory.Exists(cachePath))
                    {
                        totalBytes += GetDirectorySize(cachePath);
                    }
                }
            }

            return totalBytes;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// 获取用户日志文件大小
    /// </summary>
    private long GetUserLogFilesSize()
    {
        // Adds four recursive extension searches, each counting only files last written more than
        // 30 days ago that CanDeleteFile accepts.
        try
        {
            long totalBytes = 0;
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var tempPath = Path.GetTempPath();

            // 搜索.log文件
            totalBytes += SearchFilesByExtension(localAppData, ".log", 30);

            // 搜索临时目录中的日志文件
            totalBytes += SearchFilesByExtension(tempPath, ".log", 30);

            // 搜索临时目录中的临时文件
            totalBytes += SearchFilesByExtension(tempPath, ".tmp", 30);

            // 搜索备份文件
            totalBytes += SearchFilesByExtension(tempPath, ".bak", 30);

            return totalBytes;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// 按扩展名搜索文件
    /// </summary>
    private long SearchFilesByExtension(string directory, string extension, int daysOld)
    {
        // Builds the pattern by prefixing "*", so ".log" becomes "*.log", and walks subfolders
        // through ListOptions. The cutoff is now minus daysOld, so with 30 a file written 31 days
        // ago counts and one written 29 days ago does not.
        try
        {
            if (!Directory.Exists(directory))
                return 0;

            long totalBytes = 0;
            DateTime cutoffDate = DateTime.Now.AddDays(-daysOld);

            var files = Directory.EnumerateFiles(directory, $"*{extension}", ListOptions(SearchOption.AllDirectories));
            foreach (var file in files)
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffDate && CanDeleteFile(file))
                    {
                        totalBytes += fileInfo.Length;
                    }
                }
                catch
                {
                    // 忽略无法访问的文件
                }
            }

            return totalBytes;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// 获取目录大小
    /// </summary>
    private long GetDirectorySize(string path)
    {
        // Recursively sums files CanDeleteFile accepts. Unlike GetDirectorySizeForWeChat, a
        // failure while listing a level returns 0 for that whole level, discarding bytes already
        // added there; a failing subfolder returns 0 from its own call, leaving its siblings
        // intact.
        try
        {
            if (!Directory.Exists(path))
                return 0;

            long totalBytes = 0;

            // 遍历所有文件
            var files = Directory.EnumerateFiles(path);
            foreach (var file in files)
            {
                try
                {
                    if (CanDeleteFile(file))
                    {
                        var fileInfo = new FileInfo(file);
                        totalBytes += fileInfo.Length;
                    }
                }
                catch
                {
                    // 忽略无法访问的文件
                }
            }

            // 遍历所有子目录
            var subDirs = Directory.EnumerateDirectories(path);
            foreach (var subDir in subDirs)
            {
                totalBytes += GetDirectorySize(subDir);
            }

            return totalBytes;
        }
        catch
        {
            return 0;
        }
    }

    #endregion

    #region 清理操作

    /// <summary>
    /// 开始清理按钮点击事件
    /// </summary>
    private async void CleanButton_Click(object sender, RoutedEventArgs e)
    {
        // Disables the button and shows the overlay before the run, so a second click cannot start
        // another pass while this one owns _cancellationTokenSource. A cancel shows its message
        // for one second, and the finally block hides the overlay, re-enables the button and
        // releases the token source in every outcome.
        _cleanButton.IsEnabled = false;
        _progressOverlay.Visibility = Visibility.Visible;
        _cleanProgress.Value = 0;
        _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_ScanningForJunkFiles");

        // A fresh source for each run; CancelButton_Click cancels through this field.
        _cancellationTokenSource = new CancellationTokenSource();

        try
        {
            await ScanAndCleanAsync(_cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            _cleanProgressText.Text = LocalizedStrings.Get("Common_ScanCanceled");
            await Task.Delay(1000);
        }
        finally
        {
            _progressOverlay.Visibility = Visibility.Collapsed;
            _cleanButton.IsEnabled = true;
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    /// <summary>
    /// 扫描并清理垃圾文件
    /// </summary>
    private async Task ScanAndCleanAsync(CancellationToken cancellationToken)
    {
        // Runs in two pool-thread phases: scanning fills filesToDelete and moves progress to 80,
        // then deleting moves it toward 98, and the UI thread sets 100. Progress and status writes
        // from the pool go through Dispatcher.Invoke. Cancellation is checked between steps and
        // per file, and the OperationCanceledException surfaces to CleanButton_Click. Afterward
        // the headline figure is reduced by the bytes actually freed rather than rescanned.
        _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_ScanningForJunkFiles");
        _cleanProgress.Value = 0;

        // Filled only on the scan task and read only after that task completes, so the two tasks
        // never touch it at the same time.
        var filesToDelete = new List<string>();
        int skippedFiles = 0;

        await Task.Run(() =>
        {
            cancellationToken.ThrowIfCancellationRequested();

            // 1. 扫描Windows临时文件
            Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_ScanTemporaryFiles"));
            // The searches overlap, since the recursive temp "*.*" pass already includes its .tmp,
            // .bak and .old files, so one path can appear more than once. The File.Exists check
            // during deletion turns a repeat into a no-op that neither adds bytes nor raises an
            // error.
            filesToDelete.AddRange(GetFilesToDelete(Path.GetTempPath(), "*.*", 0, cancellationToken, SearchOption.AllDirectories));
            Dispatcher.Invoke(() => _cleanProgress.Value = 10);
            cancellationToken.ThrowIfCancellationRequested();

            // 2. 扫描系统缓存
            Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_ScanSystemCache"));
            string iePath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            filesToDelete.AddRange(GetFilesToDelete(iePath, "*.*", 0, cancellationToken, SearchOption.AllDirectories));
            Dispatcher.Invoke(() => _cleanProgress.Value = 20);
            cancellationToken.ThrowIfCancellationRequested();

            // 3. 扫描浏览器缓存
            Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_ScanBrowserCache"));
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string chromePath = Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache");
            filesToDelete.AddRange(GetFilesToDelete(chromePath, "*.*", 0, cancellationToken, SearchOption.AllDirectories));

            string edgePath = Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache");
            filesToDelete.AddRange(GetFilesToDelete(edgePath, "*.*", 0, cancellationToken, SearchOption.AllDirectories));

            string firefoxPath = Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles");
            if (Directory.Exists(firefoxPath))
            {
                foreach (var profile in Directory.GetDirectories(firefoxPath))
                {
                    filesToDelete.AddRange(GetFilesToDelete(Path.Combine(profile, "cache2"), "*.*", 0, cancellationToken, SearchOption.AllDirectories));
                }
            }
            Dispatcher.Invoke(() => _cleanProgress.Value = 35);
            cancellationToken.ThrowIfCancellationRequested();

            // 4. 扫描Windows系统更新缓存
            Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_ScanWindowsUpdateCache"));
            string windowsUpdatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SoftwareDistribution", "Download");
            filesToDelete.AddRange(GetFilesToDelete(windowsUpdatePath, "*.*", 0, cancellationToken, SearchOption.AllDirectories));
            Dispatcher.Invoke(() => _cleanProgress.Value = 50);
            cancellationToken.ThrowIfCancellationRequested();

            // 5. 扫描缩略图缓存
            Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_ScanThumbnailCache"));
            string thumbCachePath = Path.Combine(localAppData, "Microsoft", "Windows", "Explorer");
            filesToDelete.AddRange(GetFilesToDelete(thumbCachePath, "thumbcache_*.db", 0, cancellationToken, SearchOption.AllDirectories));
            Dispatcher.Invoke(() => _cleanProgress.Value = 60);
            cancellationToken.ThrowIfCancellationRequested();

            // 6. 扫描旧日志文件
            Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_ScanLogsAndTemporaryFiles"));
            // The log search walks all of local app data with a seven-day cutoff, while the temp
            // searches use 0 days for .tmp and 7 for .bak and .old.
            filesToDelete.AddRange(SearchOldFiles(localAppData, ".log", 7, cancellationToken));

            // 临时文件（任何时间）
            filesToDelete.AddRange(SearchOldFiles(Path.GetTempPath(), ".tmp", 0, cancellationToken));

            // 备份文件（超过7天）
            filesToDelete.AddRange(SearchOldFiles(Path.GetTempPath(), ".bak", 7, cancellationToken));
            filesToDelete.AddRange(SearchOldFiles(Path.GetTempPath(), ".old", 7, cancellationToken));

            Dispatcher.Invoke(() => _cleanProgress.Value = 75);
            cancellationToken.ThrowIfCancellationRequested();

            Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Get("Common_ScanCompleted"));
            Dispatcher.Invoke(() => _cleanProgress.Value = 80);
        }, cancellationToken);

        // Checked again on the UI thread, so a cancel that lands just after the scan stops before
        // any file is deleted.
        cancellationToken.ThrowIfCancellationRequested();

        // 开始清理文件
        _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_CleaningUp");
        long totalCleanedBytes = 0;

        await Task.Run(() =>
        {
            int totalFiles = filesToDelete.Count;
            int processedFiles = 0;

            foreach (var filePath in filesToDelete)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Only files that still exist are measured and deleted; the size is read
                    // before deletion because it cannot be read afterward.
                    if (File.Exists(filePath))
                    {
                        var fileInfo = new FileInfo(filePath);
                        long fileSize = fileInfo.Length;
                        File.Delete(filePath);
                        totalCleanedBytes += fileSize;
                        processedFiles++;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Access and I/O failures count as skipped and trigger the message box; any
                    // other exception drops the file silently without counting it.
                    skippedFiles++;
                }
                catch (IOException)
                {
                    skippedFiles++;
                }
                catch
                {
                    // 其他删除错误也跳过
                }

                // Maps deletions onto 80–98: with 200 files and 50 deleted, 50/200 × 18 = 4.5,
                // cast to 4, gives 84. Only deleted files advance it, and with an empty list the
                // loop body never runs, so totalFiles is never a zero divisor.
                int progress = 80 + (int)((processedFiles / (double)totalFiles) * 18);
                if (progress > 98) progress = 98;
                Dispatcher.Invoke(() => _cleanProgress.Value = progress);
            }
        }, cancellationToken);

        // 清理完成
        _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_CleanupCompleted");
        _cleanProgress.Value = 100;

        // Two localized texts are joined and trimmed into one box, shown only when at least one
        // file was skipped.
        if (skippedFiles > 0)
            MessageBox.Show((LocalizedStrings.Format("CleanPage_ValueFilesCannotBeCleanedBecauseTheyAreOccupiedOrHave", skippedFiles)
                + LocalizedStrings.Get("CleanPage_TipSomeSystemFilesRequireAdministratorRightsToDeleteItIs")).Trim(), LocalizedStrings.Get("Common_CleanResults"));

        // 计算剩余可清理空间：总空间 - 已清理文件大小
        try
        {
            // Rebuilds bytes from the displayed figure: "1.5 GB" parses to 1,610,612,736, and
            // freeing 536,870,912 bytes leaves 1,073,741,824, which is 1024 MB and shows as "1.0
            // GB". Math.Max keeps the result from going negative when more was freed than the
            // display held.
            var totalCleanableText = (_cleanableSizeText.Text + " " + _cleanableSizeUnit.Text).Trim();
            var totalCleanableBytes = ParseSize(totalCleanableText);
            var remainingBytes = Math.Max(0, totalCleanableBytes - totalCleanedBytes);
            double remainingMb = remainingBytes / (1024.0 * 1024.0);
            UpdateCleanableSizeDisplay(remainingMb);
        }
        catch
        {
            // 获取失败时保持界面不变
        }

        // Holds the completed state on the overlay before CleanButton_Click's finally block hides
        // it.
        await Task.Delay(1500);
    }

    /// <summary>
    /// The listing of the SearchOption overloads, except that a subfolder that denies listing
    /// (such as the old junctions under LocalAppData and Documents) is skipped instead of ending
    /// the whole enumeration.
    /// </summary>
    private static EnumerationOptions ListOptions(SearchOption option) => new()
    {
        RecurseSubdirectories = option == SearchOption.AllDirectories,
        IgnoreInaccessible = true,
        MatchType = MatchType.Win32,
        AttributesToSkip = 0
    };

    /// <summary>
    /// 获取需要清理的文件列表
    /// </summary>
    private List<string> GetFilesToDelete(string directory, string searchPattern, int daysOld,
        CancellationToken cancellationToken = default, SearchOption searchOption = SearchOption.AllDirectories)
    {
        // Keeps files last written before now minus daysOld that are not System-flagged and pass
        // CanDeleteFile; with daysOld 0 every file written before the call qualifies. The search
        // defaults to all subfolders. Cancellation is checked per file and rethrown past the
        // general catch, while any other listing failure returns the files gathered so far.
        var files = new List<string>();

        try
        {
            if (!Directory.Exists(directory))
                return files;

            var allFiles = Directory.EnumerateFiles(directory, searchPattern, ListOptions(searchOption));
            var now = DateTime.Now;
            var cutoffDate = now.AddDays(-daysOld);

            foreach (var file in allFiles)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var fileInfo = new FileInfo(file);
                    // Short-circuiting means recent or System-flagged files never reach
                    // CanDeleteFile's open attempt.
                    if (fileInfo.LastWriteTime < cutoffDate && (fileInfo.Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        if (CanDeleteFile(file))
                            files.Add(file);
                    }
                }
                catch
                {
                    // 忽略无法访问的文件
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Rethrown so the general catch below does not turn a cancel into a partial result.
            throw;
        }
        catch (Exception)
        {
            // 忽略无法访问的目录
        }

        return files;
    }

    /// <summary>
    /// 搜索旧文件
    /// </summary>
    private List<string> SearchOldFiles(string directory, string extension, int daysOld, CancellationToken cancellationToken = default)
    {
        // Same filtering as GetFilesToDelete, but the pattern is "*" plus the extension and the
        // search is always recursive: ".bak" with 7 days lists every .bak file under the folder
        // last written more than a week ago.
        var files = new List<string>();

        try
        {
            if (!Directory.Exists(directory))
                return files;

            var now = DateTime.Now;
            var cutoffDate = now.AddDays(-daysOld);

            var allFiles = Directory.EnumerateFiles(directory, $"*{extension}", ListOptions(SearchOption.AllDirectories));
            foreach (var file in allFiles)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffDate && (fileInfo.Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        if (CanDeleteFile(file))
                            files.Add(file);
                    }
                }
                catch
                {
                    // 忽略无法访问的文件
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // 忽略无法访问的目录
        }

        return files;
    }

    /// <summary>
    /// 检查文件是否可以删除
    /// </summary>
    private bool CanDeleteFile(string filePath)
    {
        // Returns true only for an existing file that is neither System nor ReadOnly and can be
        // opened for read-write while sharing only read and delete. A file another process holds
        // open for writing, or one the user may not write, throws on open and yields false, so
        // such files drop out of scans before deletion is attempted. Any exception yields false.
        try
        {
            if (!File.Exists(filePath))
                return false;

            var fileInfo = new FileInfo(filePath);

            if ((fileInfo.Attributes & FileAttributes.System) == FileAttributes.System)
                return false;

            if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                return false;

            // The handle is opened and closed at once; nothing is read or written through it.
            using (var fs = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete))
            {
                // 仅用于测试
            }

            return true;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (IOException)
        {
            return false;
        }
        catch
        {
            return false;
        }
    }

    #endregion

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Trips whichever clean flow currently owns the source; when none is running the field is
        // null and nothing happens.
        _cancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// 微信清理点击事件
    /// </summary>
    private void WeChatItem_Click(object sender, MouseButtonEventArgs e)
    {
        // If the page is not hosted inside a Frame, no navigation happens.
        var frame = FindParentFrame();
        frame?.Navigate(new WeChatCleanPage());
    }

    /// <summary>
    /// QQ清理点击事件
    /// </summary>
    private void QQItem_Click(object sender, MouseButtonEventArgs e)
    {
        var frame = FindParentFrame();
        frame?.Navigate(new QQCleanPage());
    }

    /// <summary>
    /// 查找父级Frame
    /// </summary>
    private Frame? FindParentFrame()
    {
        // Walks visual parents from the page upward and returns the first Frame; reaching the tree
        // root yields null.
        DependencyObject? parent = this;
        while (parent != null)
        {
            parent = VisualTreeHelper.GetParent(parent);
            if (parent is Frame frame)
                return frame;
        }
        return null;
    }

    /// <summary>
    /// 清理项点击事件 - 显示滑出面板
    /// </summary>
    private void CleanItem_Click(object sender, MouseButtonEventArgs e)
    {
        // Stops the mouse event from reaching handlers on parent elements.
        e.Handled = true; // 阻止冒泡到父容器

        // 获取点击的Border
        if (sender is not Border border)
            return;

        // 通过 Tag 获取清理类型
        var tag = border.Tag as string;
        // Only the four drawer tags open a drawer; any other tag, a missing tag or a non-Border
        // sender is ignored.
        if (string.IsNullOrEmpty(tag))
            return;

        // 打开滑出面板
        if (tag is "DiskC" or "Common" or "LargeFile" or "SoftwareUninstall")
            _ = OpenCleanDrawerAsync(tag);
    }

    private async Task OpenCleanDrawerAsync(string type)
    {
        // Sets _currentSlideType before loading, which lets only this category's loader publish
        // into _slideItems. The drawer is created empty with a callback bound to this type, shown
        // in its loading state, then filled with whatever _slideItems holds once the load
        // finishes.
        _currentSlideType = type;
        // Without a MainWindow host no drawer opens, but the type has already been recorded.
        if (Window.GetWindow(this) is not MainWindow mainWindow)
            return;

        // An unmatched type throws; CleanItem_Click passes only the four listed tags.
        CleanToolDrawerBase drawer = type switch
        {
            "DiskC" => new DiskCCleanDrawer(
                [], items => ExecuteDrawerSelection(type, items)),
            "Common" => new CommonCleanDrawer(
                [], items => ExecuteDrawerSelection(type, items)),
            "LargeFile" => new LargeFileCleanDrawer(
                [], items => ExecuteDrawerSelection(type, items)),
            "SoftwareUninstall" => new SoftwareUninstallDrawer(
                [], items => ExecuteDrawerSelection(type, items)),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        drawer.SetLoading();
        mainWindow.OpenDrawer(drawer);
        await LoadCleanDrawerDataAsync(type);
        drawer.ReplaceItems(_slideItems);
    }

    private void ExecuteDrawerSelection(string type, List<SlideCleanItem> selectedItems)
    {
        // An empty selection returns with the drawer still open. Otherwise the type is recorded
        // again, since ExecuteSlideCleanAsync branches on _currentSlideType, the drawer closes,
        // the overlay appears and a fresh token source is created before the clean starts without
        // being awaited.
        if (selectedItems.Count == 0)
            return;

        _currentSlideType = type;
        if (Window.GetWindow(this) is MainWindow mainWindow)
            mainWindow.CloseDrawer();

        _cleanButton.IsEnabled = false;
        _progressOverlay.Visibility = Visibility.Visible;
        _cleanProgress.Value = 0;
        var cleanLabel = type switch
        {
            "Common" => LocalizedStrings.Get("CleanPage_CommonItems"),
            "LargeFile" => LocalizedStrings.Get("CleanPage_LargeFiles"),
            "SoftwareUninstall" => LocalizedStrings.Get("CleanPage_Software"),
            _ => LocalizedStrings.Get("CleanPage_CDrive")
        };
        // Uninstall shows a launcher text; the other types format their category label into the
        // cleaning text.
        _cleanProgressText.Text = type == "SoftwareUninstall" ? LocalizedStrings.Get("CleanPage_StartingUninstaller") : LocalizedStrings.Format("CleanPage_CleaningValue", cleanLabel);

        _cancellationTokenSource = new CancellationTokenSource();
        _ = ExecuteSlideCleanAsync(selectedItems, _cancellationTokenSource.Token);
    }

    private async Task LoadCleanDrawerDataAsync(string type)
    {
        // Any type other than the first three loads the installed-software list.
        if (type == "DiskC") await LoadDiskCSlideDataAsync();
        else if (type == "Common") await LoadCommonSlideDataAsync();
        else if (type == "LargeFile") await LoadLargeFileSlideDataAsync();
        else await LoadSoftwareUninstallDataAsync();
    }

    /// <summary>
    /// 加载磁盘C:系统垃圾桶清理滑出数据
    /// </summary>
    private async Task LoadDiskCSlideDataAsync()
    {
        // Builds one row per folder, pattern and age entry on a pool thread, sized like
        // CalculateDiskCCleanSize through top-level listing in GetFilesToDeleteForSlide. Rows
        // carry no file path, so ExecuteSlideCleanAsync rebuilds each row's files from its label;
        // the labels here must match the ones compared there. A row whose sizing throws is still
        // added with size 0, so every entry appears.
        await Task.Run(() =>
        {
            var items = new List<SlideCleanItem>();

            // 获取路径
            var windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            var tempDir = Path.GetTempPath();
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // 临时文件清理（Windows/Temp、SoftwareDistribution/Download、Prefetch等）
            var cleanDirs = new List<(string Dir, string Pattern, string Label, string Desc, string Cat, int Days)>
            {
                (Path.Combine(windowsDir, "Temp"), "*.*", LocalizedStrings.Get("CleanPage_WindowsTemporaryFiles"), LocalizedStrings.Get("CleanPage_TemporaryDataGeneratedWhenTheSystemIsRunning"), LocalizedStrings.Get("CleanPage_SystemJunk"), 0),
                (Path.Combine(windowsDir, "SoftwareDistribution", "Download"), "*.*", LocalizedStrings.Get("CleanPage_WindowsUpdateCache"), LocalizedStrings.Get("CleanPage_InstallationFilesForSystemUpdateDownloads"), LocalizedStrings.Get("CleanPage_SystemJunk"), 0),
                (Path.Combine(windowsDir, "Prefetch"), "*.pf", LocalizedStrings.Get("CleanPage_PrefetchFile"), LocalizedStrings.Get("CleanPage_CacheFileForAccelerationProgramStartup"), LocalizedStrings.Get("CleanPage_SystemJunk"), 7),
                (Path.Combine(windowsDir, "System32", "LogFiles"), "*.*", LocalizedStrings.Get("CleanPage_SystemLogFiles"), LocalizedStrings.Get("CleanPage_WindowsSystemOperationLog"), LocalizedStrings.Get("CleanPage_SystemJunk"), 30),
                (Path.Combine(windowsDir, "System32", "catroot2"), "*.*", LocalizedStrings.Get("CleanPage_CertificateCache"), LocalizedStrings.Get("CleanPage_SystemCertificateVerificationCacheFile"), LocalizedStrings.Get("CleanPage_SystemJunk"), 0),

                (tempDir, "*.tmp", LocalizedStrings.Get("CleanPage_TemporaryFilesTmp"), LocalizedStrings.Get("CleanPage_TemporaryFilesGeneratedByApplications"), LocalizedStrings.Get("CleanPage_UserGarbage"), 0),
                (tempDir, "*.log", LocalizedStrings.Get("CleanPage_TemporaryLogLog"), LocalizedStrings.Get("CleanPage_LogsGeneratedByTheApplication"), LocalizedStrings.Get("CleanPage_UserGarbage"), 7),
                (tempDir, "*.bak", LocalizedStrings.Get("CleanPage_BackupFileBak"), LocalizedStrings.Get("CleanPage_BackupGeneratedByApplication"), LocalizedStrings.Get("CleanPage_UserGarbage"), 7),
                (tempDir, "*.old", LocalizedStrings.Get("CleanPage_OldVersionFileOld"), LocalizedStrings.Get("CleanPage_OldFilesLeftBehindAfterUpdates"), LocalizedStrings.Get("CleanPage_UserGarbage"), 7),
                (localAppData, "*.log", LocalizedStrings.Get("CleanPage_ApplicationLogFile"), LocalizedStrings.Get("CleanPage_LogsForVariousApplications"), LocalizedStrings.Get("CleanPage_UserGarbage"), 30),
            };

            foreach (var (dir, pattern, label, desc, cat, daysOld) in cleanDirs)
            {
                try
                {
                    long totalSize = 0;
                    if (Directory.Exists(dir))
                    {
                        var files = GetFilesToDeleteForSlide(dir, pattern, daysOld);
                        foreach (var file in files)
                        {
                            try
                            {
                                if (File.Exists(file))
                                    totalSize += new FileInfo(file).Length;
                            }
                            catch { }
                        }
                    }
                    // Rows start unchecked; the selection comes from the drawer's callback.
                    items.Add(new SlideCleanItem { Label = label, Description = desc, SizeBytes = totalSize, Category = cat, IsChecked = false });
                }
                catch
                {
                    items.Add(new SlideCleanItem { Label = label, Description = desc, SizeBytes = 0, Category = cat, IsChecked = false });
                }
            }

            // A load that ends after another drawer was opened leaves the shared list alone, so
            // that drawer never gets (and cleans) this load's items.
            Dispatcher.Invoke(() => { if (_currentSlideType == "DiskC") _slideItems = items; });
        });
    }

    /// <summary>
    /// 加载通用垃圾清理滑出数据（包含子目录搜索）
    /// </summary>
    private async Task LoadCommonSlideDataAsync()
    {
        // Builds rows the same way as the system drawer but from the common entries. Each row is
        // sized on its own, so a file matching two rows, such as a temp .tmp file under both the
        // "*.*" and "*.tmp" rows, counts in both, unlike the deduplicated card total. The .bak row
        // uses 30 days, which ExecuteSlideCleanAsync reproduces when _currentSlideType is
        // "Common".
        await Task.Run(() =>
        {
            var items = new List<SlideCleanItem>();

            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var tempDir = Path.GetTempPath();
            var downloadDir = Path.Combine(userProfile, "Downloads");

            // 通用垃圾清理项
            var cleanItems = new List<(string Dir, string Pattern, string Label, string Desc, string Cat, int Days)>
            {
                // 用户临时文件
                (tempDir, "*.*", LocalizedStrings.Get("CleanPage_UserTemporaryFiles"), LocalizedStrings.Get("CleanPage_TemporaryFilesGeneratedByWindowsAndPrograms"), LocalizedStrings.Get("CleanPage_SystemCache"), 0),

                // 浏览器缓存 - IE/Edge
                (Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", LocalizedStrings.Get("CleanPage_IEBrowserCache"), LocalizedStrings.Get("CleanPage_InternetExplorerCacheData"), LocalizedStrings.Get("CleanPage_BrowserCache"), 0),
                (Path.Combine(localAppData, "Microsoft", "Windows", "INetCache"), "*.*", LocalizedStrings.Get("CleanPage_WindowsCache"), LocalizedStrings.Get("CleanPage_SystemIECacheFiles"), LocalizedStrings.Get("CleanPage_SystemCache"), 0),

                // 浏览器缓存 - Chrome/Edge
                (Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache"), "*.*", LocalizedStrings.Get("CleanPage_ChromeBrowserCache"), LocalizedStrings.Get("CleanPage_GoogleChromeCacheData"), LocalizedStrings.Get("CleanPage_BrowserCache"), 0),
                (Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache"), "*.*", LocalizedStrings.Get("CleanPage_EdgeBrowserCache"), LocalizedStrings.Get("CleanPage_MicrosoftEdgeCacheData"), LocalizedStrings.Get("CleanPage_BrowserCache"), 0),
                (Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles"), "*.*", LocalizedStrings.Get("CleanPage_FirefoxBrowserCache"), LocalizedStrings.Get("CleanPage_MozillaFirefoxCache"), LocalizedStrings.Get("CleanPage_BrowserCache"), 0),

                // 多媒体
                (Path.Combine(localAppData, "Microsoft", "Windows", "Media Player"), "*.*", LocalizedStrings.Get("CleanPage_MediaPlayerCache"), LocalizedStrings.Get("CleanPage_WindowsMediaPlayerCache"), LocalizedStrings.Get("CleanPage_MultimediaCache"), 30),

                // 历史记录
                (Path.Combine(appData, "Microsoft", "Windows", "Recent"), "*.*", LocalizedStrings.Get("CleanPage_RecentFileRecords"), LocalizedStrings.Get("CleanPage_RecentlyOpenedDocumentRecords"), LocalizedStrings.Get("CleanPage_UserFiles"), 30),

                // 临时文件（扩展名批次）
                (tempDir, "*.tmp", LocalizedStrings.Get("CleanPage_TemporaryFilesTmp"), LocalizedStrings.Get("CleanPage_TemporaryFilesGeneratedByTheProgram"), LocalizedStrings.Get("Common_TemporaryFiles"), 0),
                (tempDir, "*.bak", LocalizedStrings.Get("CleanPage_BackupFileBak"), LocalizedStrings.Get("CleanPage_BackupDataGeneratedByTheProgram"), LocalizedStrings.Get("Common_TemporaryFiles"), 30),
                (tempDir, "*.log", LocalizedStrings.Get("CleanPage_LogFileLog"), LocalizedStrings.Get("CleanPage_LogsGeneratedByProgramExecution"), LocalizedStrings.Get("CleanPage_LogFile"), 7),
                (tempDir, "*.old", LocalizedStrings.Get("CleanPage_OldFileOld"), LocalizedStrings.Get("CleanPage_OlderVersionsOfFilesLeftBehindAfterUpdates"), LocalizedStrings.Get("Common_TemporaryFiles"), 7),

                // 应用程序日志
                (localAppData, "*.log", LocalizedStrings.Get("CleanPage_ApplicationLogFile"), LocalizedStrings.Get("CleanPage_ApplicationRunningLog"), LocalizedStrings.Get("CleanPage_LogFile"), 30),

                // 下载目录临时文件
                (downloadDir, "*.tmp", LocalizedStrings.Get("CleanPage_DownloadTemporaryFiles"), LocalizedStrings.Get("CleanPage_DownloadTemporaryFilesInDirectory"), LocalizedStrings.Get("CleanPage_UserFiles"), 0)
            };

            foreach (var (dir, pattern, label, desc, cat, daysOld) in cleanItems)
            {
                try
                {
                    long totalSize = 0;
                    if (Directory.Exists(dir))
                    {
                        // The row is recognised by comparing its localized label, so only the
                        // browser profiles row searches recursively; every other row lists its top
                        // folder only.
                        var searchOpt = label == LocalizedStrings.Get("CleanPage_FirefoxBrowserCache") ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                        var files = GetFilesToDeleteForSlideRecursive(dir, pattern, daysOld, searchOpt);
                        foreach (var file in files)
                        {
                            try
                            {
                                if (File.Exists(file))
                                    totalSize += new FileInfo(file).Length;
                            }
                            catch { }
                        }
                    }
                    items.Add(new SlideCleanItem { Label = label, Description = desc, SizeBytes = totalSize, Category = cat, IsChecked = false });
                }
                catch
                {
                    items.Add(new SlideCleanItem { Label = label, Description = desc, SizeBytes = 0, Category = cat, IsChecked = false });
                }
            }

            // Published only if this category is still the open one.
            Dispatcher.Invoke(() => { if (_currentSlideType == "Common") _slideItems = items; });
        });
    }

    /// <summary>
    /// 递归获取需要清理的文件列表（用于浏览器缓存等需要子目录的清理）
    /// </summary>
    private List<string> GetFilesToDeleteForSlideRecursive(string directory, string searchPattern, int daysOld, SearchOption option)
    {
        // Like GetFilesToDeleteForSlide, but the caller picks the depth and listing goes through
        // ListOptions, so unreadable subfolders are skipped. It applies the age cutoff and
        // CanDeleteFile without a separate System check, and swallows every error, returning what
        // was gathered.
        var files = new List<string>();
        try
        {
            if (!Directory.Exists(directory))
                return files;

            var allFiles = Directory.EnumerateFiles(directory, searchPattern, ListOptions(option));
            var now = DateTime.Now;
            var cutoffDate = now.AddDays(-daysOld);

            foreach (var file in allFiles)
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffDate && CanDeleteFile(file))
                        files.Add(file);
                }
                catch { }
            }
        }
        catch { }
        return files;
    }

    /// <summary>
    /// 加载大文件清理滑出数据
    /// </summary>
    private async Task LoadLargeFileSlideDataAsync()
    {
        // Makes one row per file of at least 100 MiB without the System attribute in six user
        // folders. Each row carries its full path in FilePath, so the cleaner deletes exactly that
        // file. The category comes from the folder name, and rows are sorted largest first.
        await Task.Run(() =>
        {
            var items = new List<SlideCleanItem>();
            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var drivePath = Path.GetPathRoot(userProfile) ?? "C:\\"; // e.g. "C:\\"
            // Path.GetPathRoot of a profile on drive C gives C:\, which the trims reduce to "C";
            // the fallback applies only when the root is null.
            var driveLabel = drivePath.TrimEnd('\\').TrimEnd(':').ToUpperInvariant(); // e.g. "C"

            var scanDirs = new List<string>
            {
                Path.Combine(userProfile, "Downloads"),
                Path.Combine(userProfile, "Desktop"),
                Path.Combine(userProfile, "Documents"),
                Path.Combine(userProfile, "Videos"),
                Path.Combine(userProfile, "Pictures"),
                Path.Combine(userProfile, "Music"),
            };

            var dirCategoryMap = new Dictionary<string, string>
            {
                ["Downloads"] = LocalizedStrings.Get("CleanPage_DownloadFile"),
                ["Desktop"] = LocalizedStrings.Get("CleanPage_DesktopFiles"),
                ["Documents"] = LocalizedStrings.Get("CleanPage_DocumentationFile"),
                ["Videos"] = LocalizedStrings.Get("CleanPage_VideoFile"),
                ["Pictures"] = LocalizedStrings.Get("CleanPage_ImageFiles"),
                ["Music"] = LocalizedStrings.Get("CleanPage_MusicFiles"),
            };

            foreach (var dir in scanDirs)
            {
                try
                {
                    if (!Directory.Exists(dir))
                        continue;

                    var dirName = Path.GetFileName(dir);
                    // The keys use the same folder names as scanDirs, so these six folders always
                    // find a category and the fallback is not reached for them.
                    var category = dirCategoryMap.ContainsKey(dirName) ? dirCategoryMap[dirName] : LocalizedStrings.Get("CleanPage_OtherDocuments");

                    var files = Directory.EnumerateFiles(dir, "*.*", ListOptions(SearchOption.AllDirectories));
                    foreach (var file in files)
                    {
                        try
                        {
                            var fileInfo = new FileInfo(file);
                            if (fileInfo.Length < 100L * 1024 * 1024)
                                continue;

                            if (fileInfo.Attributes.HasFlag(FileAttributes.System))
                                continue;

                            // 构建简洁的显示路径：盘符\相对路径（无 "Users" 前缀）
                            string displayPath = file;
                            // Drops the root and prefixes the drive letter with the suffix text:
                            // C:\Users\name\Videos\a.mp4 becomes C盘\Users\name\Videos\a.mp4. A
                            // path that does not start with the root keeps its full form.
                            if (file.StartsWith(drivePath, StringComparison.OrdinalIgnoreCase))
                            {
                                var relPath = file.Substring(drivePath.Length);
                                displayPath = driveLabel + "盘\\" + relPath;
                            }

                            items.Add(new SlideCleanItem
                            {
                                Label = fileInfo.Name,
                                Description = displayPath,
                                SizeBytes = fileInfo.Length,
                                Category = category,
                                IsChecked = false,
                                FilePath = file
                            });
                        }
                        catch { }
                    }
                }
                catch { }
            }

            items = items.OrderByDescending(i => i.SizeBytes).ToList();

            Dispatcher.Invoke(() => { if (_currentSlideType == "LargeFile") _slideItems = items; });
        });
    }

    /// <summary>
    /// 加载软件卸载滑出数据（从注册表读取已安装软件列表）
    /// </summary>
    private async Task LoadSoftwareUninstallDataAsync()
    {
        // Reads every uninstall entry with a display name under two registry paths into a row: the
        // name as label, version and publisher as description, EstimatedSize in bytes, and the raw
        // uninstall command in FilePath for ExecuteSlideCleanAsync to launch. Entries without a
        // command are still listed but start nothing when cleaned.
        await Task.Run(() =>
        {
            var items = new List<SlideCleanItem>();

            var registryPaths = new List<string>
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            foreach (var path in registryPaths)
            {
                try
                {
                    using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                    if (key == null) continue;

                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        try
                        {
                            using var subKey = key.OpenSubKey(subKeyName);
                            if (subKey == null) continue;

                            var displayName = subKey.GetValue("DisplayName") as string;
                            var displayVersion = subKey.GetValue("DisplayVersion") as string;
                            var publisher = subKey.GetValue("Publisher") as string;
                            var uninstallString = subKey.GetValue("UninstallString") as string;

                            if (string.IsNullOrEmpty(displayName))
                                continue;

                            // 估算大小
                            long estimatedSize = 0;
                            var installSize = subKey.GetValue("EstimatedSize");
                            if (installSize is int sizeKB)
                            {
                                // EstimatedSize is in kilobytes; the long multiplier avoids int
                                // overflow for values above 2,097,151 KB.
                                estimatedSize = sizeKB * 1024L;
                            }

                            // With version "2.1" and publisher "Pub", the description is the
                            // formatted version text, a space and "- Pub"; when both are missing
                            // the parts reduce to a single space, which Trim empties. The category
                            // is the system label only when the publisher contains the checked
                            // text, otherwise third-party.
                            items.Add(new SlideCleanItem
                            {
                                Label = displayName,
                                Description = ((string.IsNullOrEmpty(displayVersion) ? "" : LocalizedStrings.Format("CleanPage_VersionValue", displayVersion)) + " " + (string.IsNullOrEmpty(publisher) ? "" : "- " + publisher)).Trim(),
                                SizeBytes = estimatedSize,
                                Category = publisher?.Contains("Microsoft") == true ? LocalizedStrings.Get("CleanPage_SystemSoftware") : LocalizedStrings.Get("CleanPage_ThirdPartySoftware"),
                                IsChecked = false,
                                FilePath = uninstallString // 存储卸载命令用于执行
                            });
                        }
                        catch { }
                    }
                }
                catch { }
            }

            // 按分类和名称排序
            items = items.OrderBy(i => i.Category).ThenBy(i => i.Label).ToList();

            Dispatcher.Invoke(() => { if (_currentSlideType == "SoftwareUninstall") _slideItems = items; });
        });
    }

    /// <summary>
    /// 执行滑出面板中选中项目的清理
    /// </summary>
    private async Task ExecuteSlideCleanAsync(List<SlideCleanItem> checkedItems, CancellationToken token)
    {
        // Runs one of two paths chosen by _currentSlideType. For software it launches each
        // selected uninstall command and reports counts. Otherwise it gathers each item's files,
        // deletes them on a pool thread, runs two extra system commands for the system drive type,
        // subtracts freed bytes from the matching card, schedules a background rescan, refreshes
        // disk usage and shows a result box. The finally block restores the overlay and button and
        // releases the token source.
        int cleanedFiles = 0;
        int skippedFiles = 0;
        long totalCleanedBytes = 0;

        try
        {
            // 软件卸载特殊处理：通过 UninstallString 启动卸载程序
            if (_currentSlideType == "SoftwareUninstall")
            {
                foreach (var item in checkedItems)
                {
                    token.ThrowIfCancellationRequested();
                    await Dispatcher.InvokeAsync(() => _cleanProgressText.Text = LocalizedStrings.Format("CleanPage_UninstallingValue", item.Label));
                    try
                    {
                        if (!string.IsNullOrEmpty(item.FilePath))
                        {
                            // 解析卸载命令（可能是 "MsiExec.exe /X{GUID}" 或 "%SystemRoot%\System32\..."）
                            var cmd = item.FilePath;
                            var args = "";
                            if (cmd.StartsWith("\"") && cmd.Contains("\" "))
                            {
                                // 带引号的命令，如 "C:\Program Files\App\uninstall.exe" /quiet
                                var closeQuote = cmd.IndexOf("\" ", StringComparison.Ordinal);
                                cmd = cmd.Substring(1, closeQuote - 1);
                                args = item.FilePath.Substring(closeQuote + 1);
                            }
                            else if (cmd.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase) is var exeEnd and > 0)
                            {
                                // 不带引号的命令，如 C:\Program Files\App\uninstall.exe /S 或 msiexec.exe /x{GUID}
                                cmd = item.FilePath[..(exeEnd + 4)];
                                args = item.FilePath[(exeEnd + 5)..];
                            }
                            else if (cmd.Contains(".msi") || cmd.Contains("MsiExec"))
                            {
                                // MSI 卸载
                                if (cmd.Contains("MsiExec"))
                                {
                                    // Reached only when no ".exe " occurs in the command; a
                                    // command containing ".msi" without the other text is launched
                                    // unchanged with no arguments.
                                    cmd = "MsiExec.exe";
                                    args = item.FilePath.Replace("MsiExec.exe ", "");
                                }
                            }

                            // Launched through the shell with a visible window, so each
                            // uninstaller runs its own wizard. The returned process object is
                            // disposed without waiting, and the count records launches, not
                            // finished uninstalls.
                            using var proc = Process.Start(new ProcessStartInfo
                            {
                                FileName = cmd,
                                Arguments = args,
                                UseShellExecute = true,
                                CreateNoWindow = false
                            });
                            cleanedFiles++;
                        }
                    }
                    catch
                    {
                        // A launch failure counts as skipped and the loop moves on to the next
                        // item.
                        skippedFiles++;
                    }
                }

                // 提示用户卸载程序已启动
                await Dispatcher.InvokeAsync(() =>
                {
                    _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_TheUninstallerHasBeenStartedPleaseFollowTheWizardToCompleteThe");
                });
                await Task.Delay(2000);

                var uninstallResultMessage = LocalizedStrings.Format("CleanPage_UninstallerStartedForValueSoftware", cleanedFiles);
                if (skippedFiles > 0)
                    uninstallResultMessage += LocalizedStrings.Format("CleanPage_ValueSoftwareFailedToUninstall", skippedFiles);

                await Dispatcher.InvokeAsync(() =>
                {
                    _cleanProgress.Value = 100;
                    _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_UninstallerStarted");
                });
                await Task.Delay(1000);

                Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(uninstallResultMessage, LocalizedStrings.Get("CleanPage_SoftwareUninstallationResults"));
                });

                await Dispatcher.InvokeAsync(() =>
                {
                    _progressOverlay.Visibility = Visibility.Collapsed;
                    _cleanButton.IsEnabled = true;
                });
                // The finally block still runs after this return; its null-conditional calls make
                // the second release a no-op.
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                return;
            }
            // The selection is never empty here because ExecuteDrawerSelection returns on zero
            // items, so the division is defined: four items give 20 points each, and progress
            // reads 20, 40, 60 and 80.
            var progressPerItem = 80.0 / checkedItems.Count;
            var currentProgress = 0.0;

            await Task.Run(() =>
            {
                foreach (var item in checkedItems)
                {
                    token.ThrowIfCancellationRequested();

                    // BeginInvoke queues the status update without waiting, so the deletion loop
                    // is not held up by the UI thread.
                    Dispatcher.BeginInvoke(() =>
                    {
                        _cleanProgressText.Text = LocalizedStrings.Format("CleanPage_CleaningValue", item.Label);
                    });

                    // 每个项目可能有一个或多个文件需要清理
                    // 根据不同类型获取对应的文件列表
                    List<string> files;

                    // Large-file rows carry their own path and are deleted directly. Label-only
                    // rows are matched against the same localized texts the loaders used, and a
                    // label that matches nothing cleans no files.
                    if (!string.IsNullOrEmpty(item.FilePath))
                    {
                        // 如果直接存储了文件路径
                        files = new List<string> { item.FilePath };
                    }
                    else
                    {
                        // 根据标签名称匹配清理类型
                        var label = item.Label;

                        // A label shared by both drawers resolves to the first branch that
                        // matches; the backup row picks 30 days for the common drawer and 7 for
                        // the system one, matching how each loader sized it. These rebuilds list
                        // the top folder only, except the browser profiles row.
                        if (label == LocalizedStrings.Get("CleanPage_WindowsTemporaryFiles"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp"), "*.*", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_WindowsUpdateCache"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SoftwareDistribution", "Download"), "*.*", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_PrefetchFile"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Prefetch"), "*.pf", 7, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_SystemLogFiles"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "LogFiles"), "*.*", 30, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_CertificateCache"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "catroot2"), "*.*", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_TemporaryFilesTmp"))
                            files = GetFilesToDelete(Path.GetTempPath(), "*.tmp", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_TemporaryLogLog"))
                            files = GetFilesToDelete(Path.GetTempPath(), "*.log", 7, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_BackupFileBak"))
                            files = GetFilesToDelete(Path.GetTempPath(), "*.bak", _currentSlideType == "Common" ? 30 : 7, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_OldVersionFileOld"))
                            files = GetFilesToDelete(Path.GetTempPath(), "*.old", 7, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_ApplicationLogFile"))
                            files = GetFilesToDelete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "*.log", 30, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_UserTemporaryFiles"))
                            files = GetFilesToDelete(Path.GetTempPath(), "*.*", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_IEBrowserCache"))
                            files = GetFilesToDelete(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_WindowsCache"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "INetCache"), "*.*", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_ChromeBrowserCache"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default", "Cache"), "*.*", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_EdgeBrowserCache"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Edge", "User Data", "Default", "Cache"), "*.*", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_FirefoxBrowserCache"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mozilla", "Firefox", "Profiles"), "*.*", 0, CancellationToken.None, SearchOption.AllDirectories);
                        else if (label == LocalizedStrings.Get("CleanPage_MediaPlayerCache"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Media Player"), "*.*", 30, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_RecentFileRecords"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent"), "*.*", 30, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_LogFileLog"))
                            files = GetFilesToDelete(Path.GetTempPath(), "*.log", 7, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_OldFileOld"))
                            files = GetFilesToDelete(Path.GetTempPath(), "*.old", 7, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else if (label == LocalizedStrings.Get("CleanPage_DownloadTemporaryFiles"))
                            files = GetFilesToDelete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"), "*.tmp", 0, CancellationToken.None, SearchOption.TopDirectoryOnly);
                        else
                            files = new List<string>();
                    }

                    // Deletes with the same per-file rules as the main clean: missing files are
                    // passed over and the size is read before deleting.
                    foreach (var filePath in files)
                    {
                        token.ThrowIfCancellationRequested();

                        try
                        {
                            if (File.Exists(filePath))
                            {
                                var fileInfo = new FileInfo(filePath);
                                long fileSize = fileInfo.Length;
                                File.Delete(filePath);
                                totalCleanedBytes += fileSize;
                                cleanedFiles++;
                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                            skippedFiles++;
                        }
                        catch (IOException)
                        {
                            skippedFiles++;
                        }
                        catch
                        {
                            // 其他删除错误也跳过
                        }
                    }

                    // Progress advances per item, not per file, and is truncated to an int before
                    // display.
                    currentProgress += progressPerItem;
                    Dispatcher.BeginInvoke(() => _cleanProgress.Value = (int)currentProgress);
                }
            }, token);

            // 最终清理步骤 - 仅磁盘C: 类型
            token.ThrowIfCancellationRequested();

            // Only the system drive type runs the recycle bin and DNS cache steps. Each waits up
            // to one second for its process, and a failure to start is ignored.
            if (_currentSlideType == "DiskC")
            {
                // 清理回收站
                await Dispatcher.InvokeAsync(() =>
                {
                    _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_CleaningRecycleBin");
                    _cleanProgress.Value = 82;
                });
                try
                {
                    await Task.Run(() =>
                    {
                        using var proc = Process.Start(new ProcessStartInfo
                        {
                            FileName = "cmd.exe",
                            Arguments = "/c rd /s /q C:\\$Recycle.Bin 2>nul",
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        });
                        proc?.WaitForExit(1000);
                    });
                }
                catch { }

                // 清理DNS缓存
                await Dispatcher.InvokeAsync(() =>
                {
                    _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_CleaningCache");
                    _cleanProgress.Value = 88;
                });
                try
                {
                    await Task.Run(() =>
                    {
                        using var proc = Process.Start(new ProcessStartInfo
                        {
                            FileName = "ipconfig.exe",
                            Arguments = "/flushdns",
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        });
                        proc?.WaitForExit(1000);
                    });
                }
                catch { }
            }

            // 清理完成
            Dispatcher.Invoke(() => _cleanProgress.Value = 95);

            // The result text switches to gigabytes at 1024 MB, so 2048 MB is reported as 2.
            // Software never reaches this point, so its label has no case in the switch.
            var totalCleanedMb = totalCleanedBytes / (1024.0 * 1024.0);
            var cleanLabel = _currentSlideType switch
            {
                "Common" => LocalizedStrings.Get("CleanPage_CommonItems"),
                "LargeFile" => LocalizedStrings.Get("CleanPage_LargeFiles"),
                _ => LocalizedStrings.Get("CleanPage_CDrive")
            };
            var resultMessage = LocalizedStrings.Format("CleanPage_ValueCleanupCompletedValueFilesCleaned", cleanLabel, cleanedFiles);
            if (totalCleanedMb >= 1024)
            {
                resultMessage += LocalizedStrings.Format("CleanPage_ATotalOfValueGBOfSpaceWasReleased", totalCleanedMb / 1024.0);
            }
            else
            {
                resultMessage += LocalizedStrings.Format("CleanPage_ATotalOfValueMBOfSpaceIsReleased", totalCleanedMb);
            }
            if (skippedFiles > 0)
            {
                resultMessage += LocalizedStrings.Format("CleanPage_ValueFilesCannotBeCleanedBecauseTheyAreOccupiedOrHave", skippedFiles);
            }
            if (_currentSlideType == "DiskC")
            {
                resultMessage += LocalizedStrings.Get("CleanPage_TipSomeSystemFilesRequireAdministratorRightsToDeleteItIs");
            }

            await Dispatcher.InvokeAsync(() =>
            {
                _cleanProgress.Value = 100;
                _cleanProgressText.Text = LocalizedStrings.Get("Common_Refreshing");
            });

            // 根据已清理的大小精确减去，不重新扫描整个目录
            try
            {
                // Subtracts from the card instead of rescanning first: a card showing "2.0 GB"
                // parses to 2,147,483,648, and freeing 1,073,741,824 bytes sets it to "1.0 GB".
                // The software type has no case, so its card is left as it is.
                long existingSize = 0;
                switch (_currentSlideType)
                {
                    case "DiskC":
                        existingSize = ParseSize(_diskCCleanText.Text);
                        break;
                    case "Common":
                        existingSize = ParseSize(_commonCleanText.Text);
                        break;
                    case "LargeFile":
                        existingSize = ParseSize(_largeFileCleanText.Text);
                        break;
                }

                var remainingSize = Math.Max(0, existingSize - totalCleanedBytes);
                var newText = FormatSize(remainingSize);

                await Dispatcher.InvokeAsync(() =>
                {
                    switch (_currentSlideType)
                    {
                        case "DiskC":
                            _diskCCleanText.Text = newText;
                            break;
                        case "Common":
                            _commonCleanText.Text = newText;
                            break;
                        case "LargeFile":
                            _largeFileCleanText.Text = newText;
                            break;
                    }
                });

                // 后台重新扫描，纠正精确计算的偏差
                _ = Task.Run(async () =>
                {
                    // Runs without being awaited and reads _currentSlideType when it runs,
                    // recomputing the card with the same Calculate method used at page load so the
                    // subtracted estimate is replaced by a fresh total.
                    try
                    {
                        long rescannedSize = 0;
                        string rescannedText = "";
                        switch (_currentSlideType)
                        {
                            case "DiskC":
                                rescannedSize = CalculateDiskCCleanSize();
                                rescannedText = FormatSize(rescannedSize);
                                await Dispatcher.InvokeAsync(() => _diskCCleanText.Text = rescannedText);
                                break;
                            case "Common":
                                rescannedSize = CalculateCommonCleanSize();
                                rescannedText = FormatSize(rescannedSize);
                                await Dispatcher.InvokeAsync(() => _commonCleanText.Text = rescannedText);
                                break;
                            case "LargeFile":
                                rescannedSize = CalculateLargeFilesSize();
                                rescannedText = FormatSize(rescannedSize);
                                await Dispatcher.InvokeAsync(() => _largeFileCleanText.Text = rescannedText);
                                break;
                        }
                    }
                    catch { }
                });

                // 同时刷新磁盘使用量
                await LoadDiskSpaceInfoAsync();
            }
            catch
            {
                // 失败时不影响用户体验
            }

            // The final status uses the freed megabytes; the result box follows after a 1.5-second
            // pause.
            await Dispatcher.InvokeAsync(() =>
            {
                _cleanProgressText.Text = LocalizedStrings.Format("CleanPage_ValueCleaningCompletedFreeValue2MB", cleanLabel, totalCleanedMb);
            });
            await Task.Delay(1500);
            Dispatcher.Invoke(() => MessageBox.Show(resultMessage, LocalizedStrings.Get("Common_CleanResults")));
        }
        catch (OperationCanceledException)
        {
            // A cancel from either the uninstall loop or the deletion task lands here; files
            // already deleted stay deleted and no result box is shown.
            await Dispatcher.InvokeAsync(() => _cleanProgressText.Text = LocalizedStrings.Get("CleanPage_OperationCanceled"));
            await Task.Delay(1000);
        }
        finally
        {
            // Runs in every outcome, undoing the overlay and button state set up by
            // ExecuteDrawerSelection.
            await Dispatcher.InvokeAsync(() =>
            {
                _progressOverlay.Visibility = Visibility.Collapsed;
                _cleanButton.IsEnabled = true;
            });
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    /// <summary>
    /// 滑出面板版 - 获取需要清理的文件列表（带天数过滤）
    /// </summary>
    private List<string> GetFilesToDeleteForSlide(string directory, string searchPattern, int daysOld)
    {
        // Lists the top folder only with the plain SearchOption overload instead of ListOptions.
        // Files older than the cutoff that CanDeleteFile accepts are returned; any failure during
        // listing returns what was gathered so far.
        var files = new List<string>();
        try
        {
            if (!Directory.Exists(directory))
                return files;

            var allFiles = Directory.EnumerateFiles(directory, searchPattern, SearchOption.TopDirectoryOnly);
            var now = DateTime.Now;
            var cutoffDate = now.AddDays(-daysOld);

            foreach (var file in allFiles)
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffDate && CanDeleteFile(file))
                        files.Add(file);
                }
                catch { }
            }
        }
        catch { }
        return files;
    }

}
