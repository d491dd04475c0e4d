/*
 * Runs a WPF disk-cleanup page: at startup it estimates reclaimable space, disk usage and four
 * card figures on pool threads and writes them to the controls through the dispatcher. The main
 * button and the slide-in panel opened from the category cards scan folder lists by pattern and
 * minimum age, delete the files found on a pool thread while reporting progress, and then refresh
 * the estimates; the C-drive runs also empty the recycle bin and flush the DNS cache. The panel
 * keeps its rows in _slideItems, which rendering, the checkboxes, select-all, the footer total and
 * the panel clean all share; its uninstall variant launches registry uninstall commands instead of
 * deleting files. _currentSlideType names the open panel, so a scan that finishes after another
 * panel was opened is discarded. Each run creates the shared token source, the cancel button
 * cancels it, and the run disposes and clears it when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace LenovoLegionToolkit.WPF.Pages;

public partial class CleanPage : Page
{
    /// <summary>
    /// Set by whichever clean run starts (main button, a direct card clean, or the panel clean),
    /// cancelled by CancelButton_Click, and disposed and set to null in that run's finally. Null
    /// means no run is in progress, which is why the handlers reach it through ?.;
    /// ShowComingSoonAsync reads it directly and so relies on being called inside a run that has
    /// set it.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Rows of the open slide panel. Rendering, the checkbox handlers, select-all, the footer total
    /// and the panel clean all read this one list, and each loader replaces it whole on the UI
    /// thread, so a row's IsChecked is the only record of whether it is selected.
    /// </summary>
    private List<SlideCleanItem> _slideItems = new();
    /// <summary>
    /// Panel type last opened: "DiskC", "Common", "LargeFile" or "SoftwareUninstall". Loaders
    /// compare against it before publishing rows, and the panel clean uses it to choose between
    /// launching uninstallers and deleting files, to pick the age for labels shared by two panels
    /// and to word the result.
    /// </summary>
    private string _currentSlideType = "";

    public CleanPage()
    {
        InitializeComponent();
        // The three loaders are started without being awaited. Each runs on the UI thread until
        // its first await, so the placeholder text appears at once while the scans continue in the
        // background; LoadDiskSpaceInfoAsync contains no await and finishes before the constructor
        // returns.
        LoadCleanableSizeAsync();
        LoadDiskSpaceInfoAsync();
        LoadSpecialCleanItemsAsync();
    }

    /// <summary>
    /// Sets a scanning placeholder, awaits the background estimate and resumes on the UI context to
    /// write the result. Also called after every clean to refresh the headline figure. Any
    /// exception from the estimate replaces the figure with a failure text and clears the unit.
    /// </summary>
    private async Task LoadCleanableSizeAsync()
    {
        try
        {
            // The unit is cleared so no stale unit sits beside the placeholder while the scan
            // runs.
            _cleanableSizeText.Text = "扫描中...";
            _cleanableSizeUnit.Text = "";

            // The estimate arrives in megabytes, the unit UpdateCleanableSizeDisplay expects.
            var cleanableSize = await CalculateCleanableSizeAsync();
            UpdateCleanableSizeDisplay(cleanableSize);
        }
        catch (Exception)
        {
            _cleanableSizeText.Text = "计算失败";
            _cleanableSizeUnit.Text = "";
        }
    }

    /// <summary>
    /// Switches to gigabytes at 1024 MB and writes number and unit to separate text blocks.
    /// Example: 1536 MB shows "1.5" with "GB"; 300 MB shows "300.0" with "MB".
    /// </summary>
    private void UpdateCleanableSizeDisplay(double sizeInMb)
    {
        if (sizeInMb >= 1024)
        {
            var sizeInGb = sizeInMb / 1024.0;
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
    /// Contains no await, so it runs to completion synchronously on the caller's thread. Only fixed
    /// drives that report ready are summed; removable, network and not-ready drives are left out of
    /// both totals.
    /// </summary>
    private async Task LoadDiskSpaceInfoAsync()
    {
        try
        {
            var driveInfo = DriveInfo.GetDrives();
            long totalUsed = 0;
            long totalCapacity = 0;

            foreach (var drive in driveInfo)
            {
                if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                {
                    // Used space is total size minus the space available to the current user.
                    // Example: a 500 GB drive with 200 GB free and a 250 GB drive with 50 GB free
                    // give 500 GB used of 750 GB, so the bar is set to about 66.7.
                    totalUsed += drive.TotalSize - drive.AvailableFreeSpace;
                    totalCapacity += drive.TotalSize;
                }
            }

            _usedSpaceText.Text = FormatSize(totalUsed);
            _totalSpaceText.Text = FormatSize(totalCapacity);

            // With no qualifying drive the capacity stays 0; the division is skipped and the bar
            // keeps its previous value.
            if (totalCapacity > 0)
            {
                _spaceProgress.Value = (double)totalUsed / totalCapacity * 100;
            }
        }
        catch (Exception)
        {
            _usedSpaceText.Text = "获取失败";
            _totalSpaceText.Text = "";
        }
    }

    /// <summary>
    /// Binary units with one decimal. Example: 1,572,864 bytes is at least 1,048,576 but below
    /// 1,073,741,824, so it becomes "1.5 MB"; anything below 1024 is shown as whole bytes, such as
    /// "1023 B". Negative input falls through to the byte branch.
    /// </summary>
    private string FormatSize(long bytes)
    {
        if (bytes >= 1073741824) // 1GB
        {
            return $"{bytes / 1073741824.0:F1} GB";
        }
        else if (bytes >= 1048576) // 1MB
        {
            return $"{bytes / 1048576.0:F1} MB";
        }
        else if (bytes >= 1024) // 1KB
        {
            return $"{bytes / 1024.0:F1} KB";
        }
        else
        {
            return $"{bytes} B";
        }
    }

    /// <summary>
    /// Computes the four card figures one after another on a pool thread and writes all four in one
    /// dispatcher call, so the cards change together. Runs at startup and after each clean. Each
    /// estimator catches its own errors and returns what it had summed, so an exception reaching
    /// the outer catch would come from the dispatch itself; the cards then keep their previous
    /// text.
    /// </summary>
    private async Task LoadSpecialCleanItemsAsync()
    {
        try
        {
            // All four estimators share one pool task, so the slowest of them delays every card.
            await Task.Run(() =>
            {
                // C盘清理
                long diskCSpace = CalculateDiskCCleanSize();

                // 常用清理
                long commonSpace = CalculateCommonCleanSize();

                // 大文件清理
                long largeFileSpace = CalculateLargeFilesSize();

                // 软件卸载
                long uninstallSpace = CalculateUninstallSize();

                // Dispatcher.Invoke blocks the pool thread until the UI thread has written the
                // texts, so the awaited task completes only after the cards show the new values.
                Dispatcher.Invoke(() =>
                {
                    _diskCCleanText.Text = FormatSize(diskCSpace);
                    _commonCleanText.Text = FormatSize(commonSpace);
                    _largeFileCleanText.Text = FormatSize(largeFileSpace);
                    _uninstallCleanText.Text = FormatSize(uninstallSpace);
                });
            });
        }
        catch (Exception)
        {
            // 静默失败，保持显示初始值
        }
    }

    /// <summary>
    /// Estimates the C-drive card from the same ten targets, patterns and ages that
    /// LoadDiskCSlideDataAsync shows as rows, through GetFilesToDeleteForSlide: top-level files
    /// only, filtered by age alone. An age of 0 puts the cutoff at the moment of the call, so every
    /// existing file in that folder qualifies. The single try means an exception escaping one step
    /// ends the sum with what was added so far.
    /// </summary>
    private long CalculateDiskCCleanSize()
    {
        long total = 0;

        try
        {
            // 系统临时文件
            string winTemp = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Temp";
            // The helper also returns an empty list for a missing folder; the Exists check just
            // skips the call.
            if (Directory.Exists(winTemp)) total += CalculateFilesSize(GetFilesToDeleteForSlide(winTemp, "*.*", 0));

            // Windows更新缓存
            string winUpdate = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\SoftwareDistribution\\Download";
            if (Directory.Exists(winUpdate)) total += CalculateFilesSize(GetFilesToDeleteForSlide(winUpdate, "*.*", 0));

            // Prefetch
            string prefetch = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Prefetch";
            // Prefetch: only .pf files last written more than 7 days ago.
            if (Directory.Exists(prefetch)) total += CalculateFilesSize(GetFilesToDeleteForSlide(prefetch, "*.pf", 7));

            // 系统日志
            string winLogs = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\System32\\LogFiles";
            // System log folder: any file name, older than 30 days, top level only.
            if (Directory.Exists(winLogs)) total += CalculateFilesSize(GetFilesToDeleteForSlide(winLogs, "*.*", 30));

            // 证书缓存
            string catRoot = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\System32\\catroot2";
            if (Directory.Exists(catRoot)) total += CalculateFilesSize(GetFilesToDeleteForSlide(catRoot, "*.*", 0));

            // 用户临时文件
            string tempPath = Path.GetTempPath();
            // The temp folder is summed once per extension; the four patterns do not overlap, so
            // no file is counted twice in this group. Ages: .tmp any age, .log, .bak and .old
            // older than 7 days.
            total += CalculateFilesSize(GetFilesToDeleteForSlide(tempPath, "*.tmp", 0));
            total += CalculateFilesSize(GetFilesToDeleteForSlide(tempPath, "*.log", 7));
            total += CalculateFilesSize(GetFilesToDeleteForSlide(tempPath, "*.bak", 7));
            total += CalculateFilesSize(GetFilesToDeleteForSlide(tempPath, "*.old", 7));

            // 应用日志
            string appLogs = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\";
            // The trailing separator does not change the lookup; only .log files directly in the
            // local application data folder are matched, since the helper does not recurse.
            total += CalculateFilesSize(GetFilesToDeleteForSlide(appLogs, "*.log", 30));
        }
        catch { }

        return total;
    }

    /// <summary>
    /// Estimates the common card from the same fourteen targets, in the same order and with the
    /// same ages, that LoadCommonSlideDataAsync shows as rows. Each tuple carries whether to search
    /// subfolders, and only the profiles entry does. Each target has its own try, so a failure
    /// drops just that target's contribution.
    /// </summary>
    private long CalculateCommonCleanSize()
    {
        long total = 0;

        try
        {
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string tempPath = Path.GetTempPath();
            string downloads = Path.Combine(userProfile, "Downloads");

            // Days is a minimum age in days; 0 accepts any file written before now. Recursive
            // selects AllDirectories for the entry that needs it and TopDirectoryOnly for the
            // rest.
            var targets = new List<(string Dir, string Pattern, int Days, bool Recursive)>
            {
                (tempPath, "*.*", 0, false),
                (Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", 0, false),
                (Path.Combine(localAppData, "Microsoft", "Windows", "INetCache"), "*.*", 0, false),
                (Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache"), "*.*", 0, false),
                (Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache"), "*.*", 0, false),
                (Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles"), "*.*", 0, true),
                (Path.Combine(localAppData, "Microsoft", "Windows", "Media Player"), "*.*", 30, false),
                (Path.Combine(appData, "Microsoft", "Windows", "Recent"), "*.*", 30, false),
                (tempPath, "*.tmp", 0, false),
                (tempPath, "*.bak", 30, false),
                (tempPath, "*.log", 7, false),
                (tempPath, "*.old", 7, false),
                (localAppData, "*.log", 30, false),
                (downloads, "*.tmp", 0, false),
            };

            foreach (var (dir, pattern, days, recursive) in targets)
            {
                try
                {
                    // A missing folder is skipped before the helper is called; the per-target try
                    // keeps one failing folder from ending the whole estimate.
                    if (!Directory.Exists(dir)) continue;

                    var opt = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                    var files = GetFilesToDeleteForSlideRecursive(dir, pattern, days, opt);

                    foreach (var f in files)
                    {
                        // File.Exists guards files that vanished between listing and measuring;
                        // their length is then not added.
                        try { if (File.Exists(f)) total += new FileInfo(f).Length; }
                        catch { }
                    }
                }
                catch { }
            }
        }
        catch { }

        return total;
    }

    /// <summary>
    /// Lists files matching the pattern whose last write time is strictly before now minus daysOld,
    /// at a caller-chosen depth. It does not open files or check attributes, so locked and system
    /// files are included. A file whose info cannot be read is skipped; if enumeration itself
    /// throws partway, the outer catch returns the files gathered until then, and a missing folder
    /// gives an empty list.
    /// </summary>
    private List<string> GetFilesToDeleteForSlideRecursive(string directory, string searchPattern, int daysOld, SearchOption option)
    {
        var result = new List<string>();

        try
        {
            if (!Directory.Exists(directory)) return result;

            // Example: daysOld 7 sets the cutoff to exactly seven days before this call; a file
            // written one minute after that moment is newer and left out.
            var cutoffTime = DateTime.Now.AddDays(-daysOld);

            foreach (var file in Directory.EnumerateFiles(directory, searchPattern, option))
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffTime)
                    {
                        result.Add(file);
                    }
                }
                catch { }
            }
        }
        catch { }

        return result;
    }

    /// <summary>
    /// Sums files of at least 100 MB (104,857,600 bytes) anywhere under six standard folders of the
    /// user profile, skipping files with the System attribute. These are the rules
    /// LoadLargeFileSlideDataAsync uses to list rows, so the card equals the sum of the rows that
    /// panel would list. A folder that throws during enumeration keeps what was summed before the
    /// throw.
    /// </summary>
    private long CalculateLargeFilesSize()
    {
        long total = 0;

        try
        {
            // 扫描常用用户目录
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            // 常用的大文件存储目录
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
                    if (!Directory.Exists(dir)) continue;

                    foreach (var file in Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            var fileInfo = new FileInfo(file);
                            // A 104,857,599-byte file is skipped; one of 104,857,600 bytes is
                            // counted.
                            if (fileInfo.Length < 100 * 1024 * 1024) continue;

                            var attrs = fileInfo.Attributes;
                            if ((attrs & FileAttributes.System) == FileAttributes.System) continue;

                            total += fileInfo.Length;
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }
        catch { }

        return total;
    }

    /// <summary>
    /// Adds up EstimatedSize over uninstall entries under both the native and the 32-bit registry
    /// paths of the local machine hive, considering only entries with a non-empty DisplayName. The
    /// figure is the installed footprint the entries report, not space measured on disk. Per-user
    /// entries under the current user hive are not read.
    /// </summary>
    private long CalculateUninstallSize()
    {
        long total = 0;

        try
        {
            // 从注册表获取卸载程序列表
            var regPaths = new List<string>
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            foreach (var regPath in regPaths)
            {
                try
                {
                    // OpenSubKey without a writable flag opens the key read-only, and the using
                    // block disposes it; a missing path returns null and is skipped.
                    using (var key = Registry.LocalMachine.OpenSubKey(regPath))
                    {
                        if (key == null) continue;

                        foreach (var subKeyName in key.GetSubKeyNames())
                        {
                            try
                            {
                                using (var subKey = key.OpenSubKey(subKeyName))
                                {
                                    if (subKey == null) continue;

                                    var displayName = subKey.GetValue("DisplayName") as string;
                                    if (displayName == null || string.IsNullOrEmpty(displayName)) continue;

                                    // 获取估算的安装大小
                                    var estimatedSize = subKey.GetValue("EstimatedSize");
                                    // A DWORD value arrives as int; any other type or a missing
                                    // value is ignored. The code treats the value as kilobytes,
                                    // and the 1024L factor makes the product long: 2048 adds
                                    // 2,097,152 bytes, and large values cannot overflow int
                                    // arithmetic.
                                    if (estimatedSize is int size)
                                    {
                                        total += size * 1024L; // 转换为字节
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
        }
        catch { }

        return total;
    }

    /// <summary>
    /// Runs the same target list as the scan phase of ScanAndCleanAsync, with GetFilesToDelete and
    /// SearchOldFiles, so the headline estimate counts the files the main button would delete:
    /// subfolders included, age-filtered, and only files CanDeleteFile can open exclusively at scan
    /// time. Returns megabytes, the byte sum divided by 1,048,576.
    /// </summary>
    private async Task<double> CalculateCleanableSizeAsync()
    {
        return await Task.Run(() =>
        {
            long totalSize = 0;

            // Windows临时文件
            string windowsTemp = Path.GetTempPath();
            // GetFilesToDelete opens each candidate to test it, so a file held open by another
            // process is left out of the estimate.
            totalSize += CalculateFilesSize(GetFilesToDelete(windowsTemp, "*.*", 0));

            // 系统缓存
            string internetCache = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            totalSize += CalculateFilesSize(GetFilesToDelete(internetCache, "*.*", 0));

            // Chrome缓存
            string chromeCache = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Google", "Chrome", "User Data", "Default", "Cache");
            totalSize += CalculateFilesSize(GetFilesToDelete(chromeCache, "*.*", 0));

            // Edge缓存
            string edgeCache = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Edge", "User Data", "Default", "Cache");
            totalSize += CalculateFilesSize(GetFilesToDelete(edgeCache, "*.*", 0));

            // Firefox缓存
            string firefoxCache = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Mozilla", "Firefox", "Profiles");
            // The profiles folder holds one subfolder per profile; only each profile's cache2
            // subfolder is counted, and a profile without one adds nothing.
            if (Directory.Exists(firefoxCache))
            {
                var profiles = Directory.GetDirectories(firefoxCache);
                foreach (var profile in profiles)
                {
                    string profileCache = Path.Combine(profile, "cache2");
                    totalSize += CalculateFilesSize(GetFilesToDelete(profileCache, "*.*", 0));
                }
            }

            // Windows更新缓存
            string windowsUpdateCache = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                "SoftwareDistribution", "Download");
            totalSize += CalculateFilesSize(GetFilesToDelete(windowsUpdateCache, "*.*", 0));

            // 缩略图缓存
            string thumbnailCache = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Windows", "Explorer");
            // From the Explorer folder only files named thumbcache_*.db are taken, at any depth.
            totalSize += CalculateFilesSize(GetFilesToDelete(thumbnailCache, "thumbcache_*.db", 0));

            // 日志文件和临时文件
            totalSize += CalculateFilesSize(SearchOldFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".log", 7));
            // SearchOldFiles prefixes "*", so ".tmp" searches "*.tmp" in the temp folder and all
            // its subfolders.
            totalSize += CalculateFilesSize(SearchOldFiles(Path.GetTempPath(), ".tmp", 0));
            totalSize += CalculateFilesSize(SearchOldFiles(Path.GetTempPath(), ".bak", 7));
            totalSize += CalculateFilesSize(SearchOldFiles(Path.GetTempPath(), ".old", 7));

            // Example: 3,221,225,472 bytes becomes 3072.0 MB, which UpdateCleanableSizeDisplay
            // shows as "3.0" GB.
            return totalSize / (1024.0 * 1024.0); // 转换为MB
        });
    }

    /// <summary>
    /// Sums lengths of the listed paths that still exist when measured; an empty list gives 0. No
    /// deduplication is done, so a path listed twice is added twice.
    /// </summary>
    private long CalculateFilesSize(List<string> files)
    {
        long total = 0;
        foreach (var file in files)
        {
            try
            {
                if (File.Exists(file))
                    total += new FileInfo(file).Length;
            }
            catch
            {
                // 忽略无法访问的文件
            }
        }
        return total;
    }

    /// <summary>
    /// Measures the whole temp folder tree with GetDirectorySize, which counts only files
    /// CanDeleteFile can open exclusively. Any exception yields 0.
    /// </summary>
    private long GetUserTempFilesSize()
    {
        try
        {
            long size = 0;
            string tempPath = Path.GetTempPath();
            if (Directory.Exists(tempPath))
            {
                size += GetDirectorySize(tempPath);
            }
            return size;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Adds the GetDirectorySize totals of the internet cache folder and the INetCache folder under
    /// local application data; each is measured only if it exists, and an exception makes the whole
    /// result 0 rather than a partial sum.
    /// </summary>
    private long GetUserCacheSize()
    {
        try
        {
            long size = 0;
            // Temporary Internet Files
            string tempInternet = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            if (Directory.Exists(tempInternet))
            {
                size += GetDirectorySize(tempInternet);
            }

            // Windows缓存
            string windowsCache = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Windows", "INetCache");
            if (Directory.Exists(windowsCache))
            {
                size += GetDirectorySize(windowsCache);
            }

            return size;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Adds the default-profile cache folders of two browsers and the cache2 folder of every
    /// profile under the browser profiles folder, each through GetDirectorySize. Missing folders
    /// add nothing; an exception anywhere returns 0 instead of what was summed.
    /// </summary>
    private long GetBrowserCacheSize()
    {
        try
        {
            long size = 0;
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Chrome缓存
            string chromeCache = Path.Combine(
                localAppData,
                "Google", "Chrome", "User Data", "Default", "Cache");
            if (Directory.Exists(chromeCache))
            {
                size += GetDirectorySize(chromeCache);
            }

            // Edge缓存
            string edgeCache = Path.Combine(
                localAppData,
                "Microsoft", "Edge", "User Data", "Default", "Cache");
            if (Directory.Exists(edgeCache))
            {
                size += GetDirectorySize(edgeCache);
            }

            // Firefox缓存
            string firefoxProfile = Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles");
            if (Directory.Exists(firefoxProfile))
            {
                foreach (var dir in Directory.GetDirectories(firefoxProfile))
                {
                    string cache = Path.Combine(dir, "cache2");
                    if (Directory.Exists(cache))
                    {
                        size += GetDirectorySize(cache);
                    }
                }
            }

            return size;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Applies a 30-day minimum age to .log files under local application data and to .log, .tmp
    /// and .bak files in the temp folder, all searched recursively and limited to files
    /// CanDeleteFile accepts. Each SearchFilesByExtension call returns 0 on its own failure, so one
    /// unreadable tree does not zero the others.
    /// </summary>
    private long GetUserLogFilesSize()
    {
        try
        {
            long size = 0;

            // 查找用户目录下的日志文件
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string tempPath = Path.GetTempPath();

            size += SearchFilesByExtension(localAppData, ".log", 30);
            size += SearchFilesByExtension(tempPath, ".log", 30);
            size += SearchFilesByExtension(tempPath, ".tmp", 30);
            size += SearchFilesByExtension(tempPath, ".bak", 30);

            return size;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Size-returning counterpart of SearchOldFiles: same "*" + extension pattern, recursion, age
    /// cutoff and lock check, but it sums lengths instead of listing paths. A missing folder or an
    /// enumeration error returns 0, discarding anything summed before the error.
    /// </summary>
    private long SearchFilesByExtension(string directory, string extension, int daysOld)
    {
        try
        {
            if (!Directory.Exists(directory)) return 0;

            long totalSize = 0;
            var cutoffTime = DateTime.Now.AddDays(-daysOld);

            foreach (var file in Directory.EnumerateFiles(directory, "*" + extension, SearchOption.AllDirectories))
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    // Both conditions must hold: older than the cutoff and openable for exclusive
                    // read-write access.
                    if (fileInfo.LastWriteTime < cutoffTime && CanDeleteFile(file))
                    {
                        totalSize += fileInfo.Length;
                    }
                }
                catch { }
            }

            return totalSize;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Walks the tree depth-first: files directly in the folder first, then one recursive call per
    /// subfolder, counting only files that pass CanDeleteFile. Each call has its own catch, so a
    /// subfolder that cannot be listed contributes 0 while its siblings are still counted; an error
    /// while listing this level returns 0 for the level and loses what it had summed.
    /// </summary>
    private long GetDirectorySize(string path)
    {
        try
        {
            if (!Directory.Exists(path)) return 0;

            long size = 0;

            // 计算文件大小
            foreach (var file in Directory.EnumerateFiles(path))
            {
                try
                {
                    if (CanDeleteFile(file))
                    {
                        size += new FileInfo(file).Length;
                    }
                }
                catch { }
            }

            // 递归计算子目录
            foreach (var dir in Directory.EnumerateDirectories(path))
            {
                size += GetDirectorySize(dir);
            }

            return size;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// As an event handler it is async void. It locks the button, shows the overlay, creates the
    /// shared token source and awaits the scan-and-delete pass. On cancellation it shows a notice
    /// for one second; the finally then restores the button, hides the overlay, disposes the source
    /// and nulls the field so CancelButton_Click does nothing afterwards.
    /// </summary>
    private async void CleanButton_Click(object sender, RoutedEventArgs e)
    {
        // 禁用按钮
        _cleanButton.IsEnabled = false;
        _progressOverlay.Visibility = Visibility.Visible;
        _cleanProgress.Value = 0;
        _cleanProgressText.Text = "正在扫描垃圾文件...";

        _cancellationTokenSource = new CancellationTokenSource();

        try
        {
            await ScanAndCleanAsync(_cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            _cleanProgressText.Text = "扫描已取消";
            await Task.Delay(1000);
        }
        finally
        {
            _progressOverlay.Visibility = Visibility.Hidden;
            _cleanButton.IsEnabled = true;
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    /// <summary>
    /// Two background passes share the progress bar: scanning fills 0 to 80 in fixed steps per
    /// target group, deletion moves it from 80 toward 98, and 100 marks completion. The scan pass
    /// fills filesToDelete on a pool thread and the list is read only after that await, so the two
    /// passes never touch it at once. Cancellation is checked between groups and before each file,
    /// and propagates to CleanButton_Click.
    /// </summary>
    private async Task ScanAndCleanAsync(CancellationToken cancellationToken)
    {
        // 开始扫描
        _cleanProgressText.Text = "正在扫描垃圾文件...";
        _cleanProgress.Value = 0;

        var filesToDelete = new List<string>();
        int skippedFiles = 0;

        // Pool-thread code reaches controls only through Dispatcher.Invoke; each lambda returns
        // the assigned value, so the Invoke overload with a result is chosen and the discard drops
        // that result.
        await Task.Run(() =>
        {
            // The first cancellation check comes before any folder is touched.
            cancellationToken.ThrowIfCancellationRequested();

            // 扫描临时文件
            _ = Dispatcher.Invoke(() => _cleanProgressText.Text = "扫描临时文件...");
            string windowsTemp = Path.GetTempPath();
            // Targets and ages match CalculateCleanableSizeAsync; changing one list without the
            // other makes the headline estimate diverge from what this button deletes.
            filesToDelete.AddRange(GetFilesToDelete(windowsTemp, "*.*", 0));
            _ = Dispatcher.Invoke(() => _cleanProgress.Value = 10);

            cancellationToken.ThrowIfCancellationRequested();

            // 扫描系统缓存
            _ = Dispatcher.Invoke(() => _cleanProgressText.Text = "扫描系统缓存...");
            string internetCache = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            filesToDelete.AddRange(GetFilesToDelete(internetCache, "*.*", 0));
            _ = Dispatcher.Invoke(() => _cleanProgress.Value = 20);

            cancellationToken.ThrowIfCancellationRequested();

            // 扫描浏览器缓存
            _ = Dispatcher.Invoke(() => _cleanProgressText.Text = "扫描浏览器缓存...");
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string chromeCache = Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache");
            filesToDelete.AddRange(GetFilesToDelete(chromeCache, "*.*", 0));
            string edgeCache = Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache");
            filesToDelete.AddRange(GetFilesToDelete(edgeCache, "*.*", 0));

            // Firefox缓存
            string firefoxProfile = Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles");
            // Only each profile's cache2 subfolder is scanned, not the profile data beside it.
            if (Directory.Exists(firefoxProfile))
            {
                foreach (var dir in Directory.GetDirectories(firefoxProfile))
                {
                    string cache = Path.Combine(dir, "cache2");
                    filesToDelete.AddRange(GetFilesToDelete(cache, "*.*", 0));
                }
            }
            // The steps are fixed: the bar reaches 35 after the browser group whatever number of
            // files it found.
            _ = Dispatcher.Invoke(() => _cleanProgress.Value = 35);

            cancellationToken.ThrowIfCancellationRequested();

            // 扫描Windows更新缓存
            _ = Dispatcher.Invoke(() => _cleanProgressText.Text = "扫描Windows更新缓存...");
            string windowsCache = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                "SoftwareDistribution", "Download");
            filesToDelete.AddRange(GetFilesToDelete(windowsCache, "*.*", 0));
            _ = Dispatcher.Invoke(() => _cleanProgress.Value = 50);

            cancellationToken.ThrowIfCancellationRequested();

            // 扫描缩略图缓存
            _ = Dispatcher.Invoke(() => _cleanProgressText.Text = "扫描缩略图缓存...");
            string thumbCache = Path.Combine(localAppData, "Microsoft", "Windows", "Explorer");
            filesToDelete.AddRange(GetFilesToDelete(thumbCache, "thumbcache_*.db", 0));
            _ = Dispatcher.Invoke(() => _cleanProgress.Value = 60);

            cancellationToken.ThrowIfCancellationRequested();

            // 扫描日志文件和临时文件
            _ = Dispatcher.Invoke(() => _cleanProgressText.Text = "扫描日志和临时文件...");
            filesToDelete.AddRange(SearchOldFiles(localAppData, ".log", 7));
            filesToDelete.AddRange(SearchOldFiles(Path.GetTempPath(), ".tmp", 0));
            filesToDelete.AddRange(SearchOldFiles(Path.GetTempPath(), ".bak", 7));
            filesToDelete.AddRange(SearchOldFiles(Path.GetTempPath(), ".old", 7));
            _ = Dispatcher.Invoke(() => _cleanProgress.Value = 75);

            cancellationToken.ThrowIfCancellationRequested();

            // 扫描完成
            _ = Dispatcher.Invoke(() => _cleanProgressText.Text = "扫描完成");
            _ = Dispatcher.Invoke(() => _cleanProgress.Value = 80);
        }, cancellationToken);

        // Checked again after the scan task, so a cancel that lands as the scan finishes still
        // stops before any deletion.
        cancellationToken.ThrowIfCancellationRequested();

        // 开始清理
        _cleanProgressText.Text = "正在清理...";

        int deletedCount = 0;
        await Task.Run(() =>
        {
            // totalFiles counts duplicates too, such as .tmp files found both by the *.* temp scan
            // and by the .tmp search.
            int totalFiles = filesToDelete.Count;

            // A path listed twice is deleted on its first visit; on later visits File.Exists is
            // false, so it is neither deleted nor counted again.
            foreach (var file in filesToDelete)
            {
                // Checked before each file, so a cancel stops deletion between two files; files
                // already deleted stay deleted.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                        deletedCount++;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // 权限不足，跳过此文件（常见于系统文件）
                    skippedFiles++;
                }
                catch (IOException)
                {
                    // 文件被占用或其他IO错误，跳过
                    skippedFiles++;
                }
                catch
                {
                    // 其他错误，忽略但不计入跳过数
                }

                // 更新进度条
                int progress = 80 + (int)((deletedCount / (double)totalFiles) * 18);
                // The value above follows successful deletions, not loop position, so skipped
                // files do not move the bar. Example: 250 of 1000 deleted gives 80 + (int)4.5 =
                // 84. totalFiles is at least 1 whenever the loop body runs, so the division is
                // never by zero; 98 is the ceiling until completion sets 100.
                if (progress > 98) progress = 98;
                _ = Dispatcher.Invoke(() => _cleanProgress.Value = progress);
            }
        }, cancellationToken);

        // Back on the UI context after the deletion task's await, so controls are set directly.
        _cleanProgressText.Text = "清理完成！";
        _cleanProgress.Value = 100;

        // 显示清理结果
        if (skippedFiles > 0)
        {
            // Shown only when at least one file hit an access or IO error; other exceptions are
            // not counted. The dialog is modal, so the refresh and the closing pause wait until it
            // is dismissed.
            MessageBox.Show(
                $"已成功清理 {deletedCount} 个文件，\n{skippedFiles} 个文件因被占用或权限不足无法清理。\n\n提示：部分系统文件需要管理员权限才能删除，\n建议以管理员身份运行程序以获得更好的清理效果。",
                "清理结果");
        }

        // 重新计算可清理大小
        await LoadCleanableSizeAsync();

        // Keeps the overlay on the completion state for 1.5 s before the caller's finally hides
        // it.
        await Task.Delay(1500);
    }

    /// <summary>
    /// The list used for real deletion: matching files in the folder and all its subfolders that
    /// are older than the cutoff and pass CanDeleteFile. The lock test is a snapshot, so a listed
    /// file can still fail at delete time, which the delete loops count as skipped. A missing
    /// folder gives an empty list; an enumeration error returns the files found so far.
    /// </summary>
    private List<string> GetFilesToDelete(string directory, string searchPattern, int daysOld)
    {
        var result = new List<string>();

        try
        {
            if (!Directory.Exists(directory)) return result;

            // daysOld 0 sets the cutoff to now, so the age test passes for every file written
            // before the scan.
            var cutoffTime = DateTime.Now.AddDays(-daysOld);

            foreach (var file in Directory.EnumerateFiles(directory, searchPattern, SearchOption.AllDirectories))
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffTime && CanDeleteFile(file))
                    {
                        result.Add(file);
                    }
                }
                catch
                {
                    // 忽略无法访问的文件
                }
            }
        }
        catch { }

        return result;
    }

    /// <summary>
    /// Same as GetFilesToDelete with the pattern built as "*" + extension; the extension must
    /// include its dot, e.g. ".log" becomes "*.log".
    /// </summary>
    private List<string> SearchOldFiles(string directory, string extension, int daysOld)
    {
        var result = new List<string>();

        try
        {
            if (!Directory.Exists(directory)) return result;

            var cutoffTime = DateTime.Now.AddDays(-daysOld);

            foreach (var file in Directory.EnumerateFiles(directory, "*" + extension, SearchOption.AllDirectories))
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffTime && CanDeleteFile(file))
                    {
                        result.Add(file);
                    }
                }
                catch { }
            }
        }
        catch { }

        return result;
    }

    /// <summary>
    /// Returns true only when the file exists, lacks the System attribute, and can be opened for
    /// read and write with FileShare.None, meaning no other handle is open on it and the process
    /// may write it. A read-only file fails the write open with UnauthorizedAccessException and is
    /// treated as not deletable. The handle is closed at once, so the answer holds only for that
    /// moment.
    /// </summary>
    private bool CanDeleteFile(string filePath)
    {
        // 检查文件是否可以删除（不在使用中，没有系统文件等）
        try
        {
            // A path that vanished since listing is reported as not deletable.
            if (!File.Exists(filePath)) return false;

            // 检查文件属性
            var attrs = File.GetAttributes(filePath);

            // 系统文件不删除
            if ((attrs & FileAttributes.System) == FileAttributes.System) return false;

            // 尝试打开文件以确认是否被占用
            using (File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // Leaving the using closes the handle before the caller acts on the result, so the
                // probe itself does not block the later delete.
                return true;
            }
        }
        catch (UnauthorizedAccessException)
        {
            // 权限不足，不删除
            return false;
        }
        catch (IOException)
        {
            // 文件被占用，不删除
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Cancels whichever run currently owns the token source; with no run the field is null and
    /// nothing happens. The run notices at its next ThrowIfCancellationRequested or
    /// IsCancellationRequested check.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        _cancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Opens the uninstall panel without awaiting; the returned task is not observed.
    /// </summary>
    private void UninstallItem_Click(object sender, MouseButtonEventArgs e)
    {
        OpenSlidePanelAsync("SoftwareUninstall");
    }

    /// <summary>
    /// Cards carry their type in Border.Tag. The four panel types open the slide panel instead of
    /// cleaning; any other non-empty tag starts ExecuteCleanAsync directly with the overlay shown
    /// and a new token source. Clicks from anything other than a Border with a string Tag are
    /// ignored.
    /// </summary>
    private void CleanItem_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is Border border && border.Tag is string cleanType)
        {
            // An empty Tag is ignored, so an untyped card does nothing.
            if (string.IsNullOrEmpty(cleanType)) return;

            if (cleanType == "DiskC")
            {
                OpenSlidePanelAsync("DiskC");
                return;
            }
            else if (cleanType == "Common")
            {
                OpenSlidePanelAsync("Common");
                return;
            }
            else if (cleanType == "LargeFile")
            {
                OpenSlidePanelAsync("LargeFile");
                return;
            }
            else if (cleanType == "SoftwareUninstall")
            {
                OpenSlidePanelAsync("SoftwareUninstall");
                return;
            }
            // From here on the tag names a type the panel does not handle; the overlay and token
            // source are set up as for the main button.
            _cleanButton.IsEnabled = false;
            _progressOverlay.Visibility = Visibility.Visible;
            _cleanProgress.Value = 0;
            _cleanProgressText.Text = "正在准备清理...";

            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            // Not awaited; ExecuteCleanAsync restores the overlay and button and disposes the
            // source itself.
            ExecuteCleanAsync(cleanType, cancellationToken);
        }
    }

    /// <summary>
    /// Dispatches on the type string and sends every ending through one finally that hides the
    /// overlay, re-enables the button and disposes the token source. Cancellation shows a status
    /// for one second and any other exception a failure status for 1.5 s; unknown types run the
    /// placeholder sequence of ShowComingSoonAsync.
    /// </summary>
    private async Task ExecuteCleanAsync(string cleanType, CancellationToken token)
    {
        try
        {
            switch (cleanType)
            {
                case "DiskC":
                    await CleanDiskCAsync(token);
                    break;
                case "Common":
                    await CleanCommonAsync(token);
                    break;
                case "LargeFile":
                    await ShowComingSoonAsync("大文件清理");
                    break;
                default:
                    await ShowComingSoonAsync(cleanType);
                    break;
            }
        }
        catch (OperationCanceledException)
        {
            // InvokeAsync is awaited so the status is written before the pause starts.
            await Dispatcher.InvokeAsync(() =>
            {
                _cleanProgressText.Text = "操作已取消";
            });
            await Task.Delay(1000);
        }
        catch (Exception)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                _cleanProgressText.Text = "清理失败";
            });
            await Task.Delay(1500);
        }
        finally
        {
            await Dispatcher.InvokeAsync(() =>
            {
                _progressOverlay.Visibility = Visibility.Hidden;
                _cleanButton.IsEnabled = true;
            });
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    /// <summary>
    /// Animates the bar from 0 to 100 and then shows a final status for one second. It reads the
    /// token from the shared field rather than a parameter, so it needs a run to have set
    /// _cancellationTokenSource; a cancel ends the animation early without throwing.
    /// </summary>
    private async Task ShowComingSoonAsync(string name)
    {
        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgressText.Text = $"{name}功能开发中...";
        });

        // i runs 0 through 100 inclusive: 101 updates spaced 15 ms apart, about 1.5 s plus
        // dispatch time.
        for (int i = 0; i <= 100; i++)
        {
            if (_cancellationTokenSource.Token.IsCancellationRequested)
                break;
            // Each InvokeAsync is awaited before i advances, so the lambda sees this step's value
            // even though all iterations share one loop variable.
            await Dispatcher.InvokeAsync(() =>
            {
                _cleanProgress.Value = i;
            });
            await Task.Delay(15);
        }

        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgressText.Text = "即将推出";
        });
        await Task.Delay(1000);
    }

    /// <summary>
    /// Deletes from nine targets (the C-drive panel's ten minus the certificate cache), then
    /// empties the recycle bin and flushes DNS through child processes, refreshes all three
    /// displays and reports counts and freed bytes. Deletion uses GetFilesToDelete, so subfolders
    /// are included and files locked at scan time are excluded. The counters are written on the
    /// pool thread and read only after the awaited task.
    /// </summary>
    private async Task CleanDiskCAsync(CancellationToken token)
    {
        int cleanedFiles = 0;
        int skippedFiles = 0;
        long totalCleanedBytes = 0;

        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgressText.Text = "正在扫描C盘垃圾文件...";
        });

        // 清理目标目录
        var cleanTargets = new List<(string Dir, string Pattern, int Days, string Label)>
        {
            // 系统临时文件
            (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp"), "*.*", 0, "Windows临时文件"),
            // Windows更新缓存
            (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SoftwareDistribution", "Download"), "*.*", 0, "Windows更新缓存"),
            // 预读取文件
            (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Prefetch"), "*.pf", 7, "预读取文件"),
            // 系统日志
            (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "LogFiles"), "*.*", 30, "系统日志文件"),
            // 用户临时文件
            (Path.GetTempPath(), "*.tmp", 0, "用户临时文件"),
            (Path.GetTempPath(), "*.log", 7, "临时日志文件"),
            (Path.GetTempPath(), "*.bak", 7, "临时备份文件"),
            (Path.GetTempPath(), "*.old", 7, "旧版本文件"),
            // 应用日志
            (Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "*.log", 30, "应用日志文件"),
        };

        // Example: 70 / 9 is about 7.78 per target, so the bar reads 7, 15, 23 and so on, reaching
        // about 70 after the last target.
        double progressPerStep = 70.0 / cleanTargets.Count;
        double currentProgress = 0;

        await Task.Run(() =>
        {
            foreach (var (dir, pattern, days, label) in cleanTargets)
            {
                // Cancellation is checked before each target and before each file inside it.
                token.ThrowIfCancellationRequested();

                Dispatcher.Invoke(() =>
                {
                    _cleanProgressText.Text = $"正在清理{label}...";
                });

                // Each target's list is built just before its files are deleted, so later targets
                // are scanned after earlier ones are emptied.
                var files = GetFilesToDelete(dir, pattern, days);
                foreach (var file in files)
                {
                    token.ThrowIfCancellationRequested();

                    try
                    {
                        if (File.Exists(file))
                        {
                            var fileInfo = new FileInfo(file);
                            // Length is read before the delete because the file is gone
                            // afterwards; it is added only once File.Delete has returned.
                            long fileSize = fileInfo.Length;

                            File.Delete(file);
                            cleanedFiles++;
                            totalCleanedBytes += fileSize;
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Access and IO errors count as skipped and appear in the summary; any
                        // other exception drops the file silently.
                        skippedFiles++;
                    }
                    catch (IOException)
                    {
                        skippedFiles++;
                    }
                    catch { }
                }

                currentProgress += progressPerStep;
                Dispatcher.Invoke(() =>
                {
                    _cleanProgress.Value = (int)currentProgress;
                });
            }
        }, token);

        token.ThrowIfCancellationRequested();

        // 清理回收站
        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgressText.Text = "正在清理回收站...";
        });
        try
        {
            await Task.Run(() =>
            {
                // Runs rd through cmd.exe to remove the recycle bin folder tree on C:, with 2>nul
                // discarding cmd's error output. CreateNoWindow takes effect only with
                // UseShellExecute false, which is why both are set.
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c rd /s /q C:\\$Recycle.Bin 2>nul",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using var proc = System.Diagnostics.Process.Start(psi);
                // Waits at most 5 s; if the process is still running then, the method moves on. A
                // null from Process.Start is tolerated by ?..
                proc?.WaitForExit(5000);
            });
        }
        catch { }

        // Already on the UI context here, so this Invoke runs inline.
        Dispatcher.Invoke(() =>
        {
            _cleanProgress.Value = 75;
        });

        token.ThrowIfCancellationRequested();

        // 清理DNS缓存（视为额外清理项目）
        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgressText.Text = "正在清理DNS缓存...";
        });
        try
        {
            await Task.Run(() =>
            {
                // ipconfig /flushdns clears the resolver cache, with the same hidden window and 5
                // s wait as the recycle bin step; a failure to start is swallowed.
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "ipconfig.exe",
                    Arguments = "/flushdns",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using var proc = System.Diagnostics.Process.Start(psi);
                proc?.WaitForExit(5000);
            });
        }
        catch { }

        Dispatcher.Invoke(() =>
        {
            _cleanProgress.Value = 80;
        });

        // 完成清理
        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgressText.Text = "正在刷新显示...";
        });

        // The three loaders are awaited in turn so the estimate, the card figures and the disk bar
        // reflect the deletions before the summary appears.
        await LoadCleanableSizeAsync();
        await LoadSpecialCleanItemsAsync();
        await LoadDiskSpaceInfoAsync();

        // 95 marks the refresh as done; 100 is set together with the final status.
        Dispatcher.Invoke(() =>
        {
            _cleanProgress.Value = 95;
        });

        // 格式化清理结果
        var totalCleanedMb = totalCleanedBytes / (1024.0 * 1024.0);
        string resultMessage = $"C盘清理完成！\n" +
            $"已清理 {cleanedFiles} 个文件，";

        // Example: 1536 MB freed gives "共释放 1.5 GB 空间"; 512 MB gives "共释放 512.0 MB 空间". The status
        // line written further down always uses MB.
        if (totalCleanedMb >= 1024)
        {
            resultMessage += $"共释放 {totalCleanedMb / 1024.0:F1} GB 空间。\n";
        }
        else
        {
            resultMessage += $"共释放 {totalCleanedMb:F1} MB 空间。\n";
        }

        // Only access and IO errors are counted as skipped.
        if (skippedFiles > 0)
        {
            resultMessage += $"{skippedFiles} 个文件因被占用或权限不足无法清理。\n";
        }

        resultMessage += "\n提示：部分系统文件需要管理员权限才能删除，\n建议以管理员身份运行程序以获得更好的清理效果。";

        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgress.Value = 100;
            _cleanProgressText.Text = $"C盘清理完成！释放 {totalCleanedMb:F1} MB";
        });

        // The completion status stays up for 0.8 s before the modal summary; the caller's finally
        // hides the overlay only after the dialog closes.
        await Task.Delay(800);

        Dispatcher.Invoke(() =>
        {
            MessageBox.Show(resultMessage, "C盘清理结果");
        });
    }

    /// <summary>
    /// Deletes from eleven targets, spreading 85 points of the bar across them, then refreshes the
    /// three displays and reports. The profiles target is handled apart: only the cache2 folder of
    /// each profile subfolder is cleaned. Counters are written on the pool thread and read after
    /// the awaited task.
    /// </summary>
    private async Task CleanCommonAsync(CancellationToken token)
    {
        int cleanedFiles = 0;
        int skippedFiles = 0;
        long totalCleanedBytes = 0;

        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgressText.Text = "正在扫描常用项垃圾...";
        });

        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string tempPath = Path.GetTempPath();

        var cleanTargets = new List<(string Dir, string Pattern, int Days, string Label)>
        {
            (tempPath, "*.*", 0, "用户临时文件"),
            (Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", 0, "IE缓存"),
            (Path.Combine(localAppData, "Microsoft", "Windows", "INetCache"), "*.*", 0, "Windows缓存"),
            (Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache"), "*.*", 0, "Chrome缓存"),
            (Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache"), "*.*", 0, "Edge缓存"),
            (Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles"), "*.*", 0, "Firefox缓存"),
            (Path.Combine(localAppData, "Microsoft", "Windows", "Media Player"), "*.*", 30, "Media Player缓存"),
            (Path.Combine(appData, "Microsoft", "Windows", "Recent"), "*.*", 30, "最近文件"),
            (localAppData, "*.log", 30, "应用日志"),
            (tempPath, "*.tmp", 0, "临时文件"),
            (tempPath, "*.bak", 30, "备份文件"),
        };

        // Example: 85 / 11 is about 7.73, so the bar shows 7, 15, 23 and so on, reaching about 85
        // after the last target.
        double progressPerStep = 85.0 / cleanTargets.Count;
        double currentProgress = 0;

        await Task.Run(() =>
        {
            foreach (var (dir, pattern, days, label) in cleanTargets)
            {
                token.ThrowIfCancellationRequested();

                Dispatcher.Invoke(() =>
                {
                    _cleanProgressText.Text = $"正在清理{label}...";
                });

                // Matching by label ties this branch to the label text in the list above; renaming
                // that label sends the whole profiles tree through the generic branch instead.
                if (label == "Firefox缓存" && Directory.Exists(dir))
                {
                    foreach (var subDir in Directory.GetDirectories(dir))
                    {
                        string cacheDir = Path.Combine(subDir, "cache2");
                        if (Directory.Exists(cacheDir))
                        {
                            // GetFilesToDelete recurses, so nested folders inside cache2 are
                            // included.
                            var files = GetFilesToDelete(cacheDir, pattern, days);
                            foreach (var file in files)
                            {
                                token.ThrowIfCancellationRequested();
                                try
                                {
                                    if (File.Exists(file))
                                    {
                                        // The length is read before the delete, while the file
                                        // still exists.
                                        var fileSize = new FileInfo(file).Length;
                                        File.Delete(file);
                                        cleanedFiles++;
                                        totalCleanedBytes += fileSize;
                                    }
                                }
                                catch (UnauthorizedAccessException) { skippedFiles++; }
                                catch (IOException) { skippedFiles++; }
                                catch { }
                            }
                        }
                    }
                }
                else
                {
                    // Generic branch: GetFilesToDelete searches the target's whole subtree, while
                    // the panel's estimate for the same targets counts top-level files.
                    var files = GetFilesToDelete(dir, pattern, days);
                    foreach (var file in files)
                    {
                        token.ThrowIfCancellationRequested();
                        try
                        {
                            if (File.Exists(file))
                            {
                                var fileSize = new FileInfo(file).Length;
                                File.Delete(file);
                                cleanedFiles++;
                                totalCleanedBytes += fileSize;
                            }
                        }
                        catch (UnauthorizedAccessException) { skippedFiles++; }
                        catch (IOException) { skippedFiles++; }
                        catch { }
                    }
                }

                currentProgress += progressPerStep;
                Dispatcher.Invoke(() =>
                {
                    _cleanProgress.Value = (int)currentProgress;
                });
            }
        }, token);

        token.ThrowIfCancellationRequested();

        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgressText.Text = "正在刷新显示...";
        });

        // Refreshed in the same order as after the C-drive clean.
        await LoadCleanableSizeAsync();
        await LoadSpecialCleanItemsAsync();
        await LoadDiskSpaceInfoAsync();

        Dispatcher.Invoke(() =>
        {
            _cleanProgress.Value = 95;
        });

        var totalCleanedMb = totalCleanedBytes / (1024.0 * 1024.0);
        // Unlike the C-drive summary, no administrator hint is appended here.
        string resultMessage = $"常用项清理完成！\n" +
            $"已清理 {cleanedFiles} 个文件，";

        if (totalCleanedMb >= 1024)
        {
            resultMessage += $"共释放 {totalCleanedMb / 1024.0:F1} GB 空间。\n";
        }
        else
        {
            resultMessage += $"共释放 {totalCleanedMb:F1} MB 空间。\n";
        }

        if (skippedFiles > 0)
        {
            resultMessage += $"{skippedFiles} 个文件因被占用或权限不足无法清理。\n";
        }

        await Dispatcher.InvokeAsync(() =>
        {
            _cleanProgress.Value = 100;
            _cleanProgressText.Text = $"常用项清理完成！释放 {totalCleanedMb:F1} MB";
        });

        // 0.8 s on the completion status, then the modal summary; the caller's finally runs after
        // it is closed.
        await Task.Delay(800);

        Dispatcher.Invoke(() =>
        {
            MessageBox.Show(resultMessage, "常用项清理结果");
        });
    }

    /// <summary>
    /// Records the type first, so a scan still running for another panel drops its rows when it
    /// finishes. It then shows a loading row, applies the type's title and colours (any type other
    /// than the three named ones gets the uninstall look), sizes the popup to the owning window and
    /// slides it in from 440 px to 0 over 280 ms. The data load starts after that delay and is not
    /// awaited.
    /// </summary>
    private async Task OpenSlidePanelAsync(string type)
    {
        _currentSlideType = type;

        // When the panel element is null the loading row and the footer text are both skipped.
        _slideItemsPanel?.Children.Clear();
        if (_slideItemsPanel != null)
        {
            string msg;
            switch (type)
            {
                case "LargeFile": msg = "正在扫描大文件（>100MB）..."; break;
                case "SoftwareUninstall": msg = "正在获取已安装软件..."; break;
                default: msg = "正在扫描..."; break;
            }
            // One centred placeholder row; RenderSlideItems clears it when the loader publishes.
            var loadingText = new TextBlock
            {
                Text = msg,
                FontSize = 14,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6B7280")),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 40, 0, 0)
            };
            _slideItemsPanel.Children.Add(loadingText);
            // The footer shows scanning text until the loader's render writes the checked total.
            _slideTotalSize.Text = "扫描中...";
        }

        // 设置滑出面板的内容（根据类型）
        if (type == "DiskC")
        {
            _slideTitle.Text = "C盘清理";
            _slideDesc.Text = "扫描系统垃圾，释放C盘空间";
            _slideBackBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0F2FE"));
            _slideBackIcon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0284C7"));
            _slideDriveInfo.Visibility = Visibility.Visible;
            _slideDriveIcon.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0F2FE"));
            _slideDriveIconSymbol.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0284C7"));
            _slideDriveLabel.Text = "系统盘 (C:)";
        }
        else if (type == "Common")
        {
            _slideTitle.Text = "常用项清理";
            _slideDesc.Text = "清理浏览器缓存、临时文件等常用垃圾";
            _slideBackBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEE2E2"));
            _slideBackIcon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC2626"));
            _slideDriveInfo.Visibility = Visibility.Visible;
            _slideDriveIcon.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEE2E2"));
            _slideDriveIconSymbol.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DC2626"));
            _slideDriveLabel.Text = "常用清理项";
        }
        else if (type == "LargeFile")
        {
            _slideTitle.Text = "大文件清理";
            _slideDesc.Text = "扫描清理大于100MB的大文件";
            _slideBackBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0E7FF"));
            _slideBackIcon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4F46E5"));
            // The drive usage block is hidden for the large-file and uninstall panels.
            _slideDriveInfo.Visibility = Visibility.Collapsed;
        }
        else
        {
            _slideTitle.Text = "软件卸载";
            _slideDesc.Text = "管理和卸载已安装的应用程序";
            _slideBackBtn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D1FAE5"));
            _slideBackIcon.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#059669"));
            _slideDriveInfo.Visibility = Visibility.Collapsed;
        }

        // 获取主窗口并同步弹窗尺寸
        var mainWindow = Window.GetWindow(this);
        // Returning here leaves the title and loading row set but the popup closed and no scan
        // started.
        if (mainWindow == null) return;

        // 同步弹窗大小到当前主窗口
        _slidePopup.PlacementTarget = mainWindow;
        // Relative placement with zero offsets puts the popup's top-left on the window's top-left,
        // and the grid size below makes it cover the window's current area.
        _slidePopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
        _slidePopup.HorizontalOffset = 0;
        _slidePopup.VerticalOffset = 0;
        _slidePopupGrid.Width = mainWindow.ActualWidth;
        _slidePopupGrid.Height = mainWindow.ActualHeight;

        // The popup opens with the panel at X 440, off to the right, and the animation brings it
        // to 0.
        _slidePopup.IsOpen = true;
        _slideTransform.X = 440;

        var animation = new System.Windows.Media.Animation.DoubleAnimation
        {
            From = 440,
            To = 0,
            Duration = TimeSpan.FromMilliseconds(280),
            EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
        };

        _slideTransform.BeginAnimation(TranslateTransform.XProperty, animation);

        // The 280 ms matches the animation's duration, so the scan begins once the panel is in
        // place.
        await Task.Delay(280);

        // Not awaited; the loader publishes through the dispatcher and checks _currentSlideType
        // itself.
        LoadSlidePanelDataAsync(type);
    }

    /// <summary>
    /// Starts from the transform's current X, so closing during the opening slide moves back from
    /// where the panel is. The popup closes only after the 200 ms slide-out. _slideItems and
    /// _currentSlideType are left as they are.
    /// </summary>
    private async Task CloseSlidePanelAsync()
    {
        var animation = new System.Windows.Media.Animation.DoubleAnimation
        {
            From = _slideTransform.X,
            To = 440,
            Duration = TimeSpan.FromMilliseconds(200),
            EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn }
        };

        _slideTransform.BeginAnimation(TranslateTransform.XProperty, animation);

        await Task.Delay(200);

        _slidePopup.IsOpen = false;
    }

    /// <summary>
    /// Fire-and-forget; the discard marks the unobserved task.
    /// </summary>
    private void SlidePanel_Close(object sender, MouseButtonEventArgs e)
    {
        _ = CloseSlidePanelAsync();
    }

    /// <summary>
    /// Any type other than the three named ones loads uninstall entries, matching the styling
    /// fallback in OpenSlidePanelAsync.
    /// </summary>
    private async Task LoadSlidePanelDataAsync(string type)
    {
        if (type == "DiskC")
        {
            await LoadDiskCSlideDataAsync();
        }
        else if (type == "Common")
        {
            await LoadCommonSlideDataAsync();
        }
        else if (type == "LargeFile")
        {
            await LoadLargeFileSlideDataAsync();
        }
        else
        {
            await LoadSoftwareUninstallDataAsync();
        }
    }

    /// <summary>
    /// On a pool thread it first pushes the C: usage figures, then measures each of ten targets and
    /// builds exactly one row per target: a target that throws still gets a 0-byte row. Rows start
    /// unchecked. Sizes come from GetFilesToDeleteForSlide, the same top-level, age-only scan as
    /// the C-drive card, so the rows add up to that card's figure when both scans see the same
    /// files.
    /// </summary>
    private async Task LoadDiskCSlideDataAsync()
    {
        await Task.Run(() =>
        {
            // 先加载磁盘信息
            try
            {
                // A drive that is not ready leaves the previous figures in place; any error here
                // is ignored and the rows are still built.
                var driveInfo = new DriveInfo("C");
                if (driveInfo.IsReady)
                {
                    long total = driveInfo.TotalSize;
                    long free = driveInfo.AvailableFreeSpace;
                    long used = total - free;

                    Dispatcher.Invoke(() =>
                    {
                        _slideDriveUsed.Text = FormatSize(used);
                        _slideDriveTotal.Text = FormatSize(total);
                        // Example: 500 GB total with 125 GB free gives 375 GB used, a bar value of
                        // 75 and the text "75%"; the percent text truncates, so 66.9 shows as
                        // "66%".
                        _slideDriveProgress.Value = (double)used / total * 100;
                        _slideUsedPercent.Text = $"{(int)((double)used / total * 100)}%";
                    });
                }
            }
            catch { }

            // 加载清理项
            var items = new List<SlideCleanItem>();

            // Built by concatenation, giving the same paths CalculateDiskCCleanSize uses.
            string winTemp = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Temp";
            string winUpdate = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\SoftwareDistribution\\Download";
            string prefetch = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Prefetch";
            string winLogs = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\System32\\LogFiles";
            string catRoot = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\System32\\catroot2";
            string tempPath = Path.GetTempPath();
            string appLogs = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\";

            var diskCItems = new List<(string Dir, string Pattern, string Label, string Desc, string Category, int Days)>
            {
                (winTemp, "*.*", "Windows临时文件", "系统运行时产生的临时数据", "系统垃圾", 0),
                (winUpdate, "*.*", "Windows更新缓存", "系统更新下载的安装文件", "系统垃圾", 0),
                (prefetch, "*.pf", "预读取文件", "加速程序启动的缓存文件", "系统垃圾", 7),
                (winLogs, "*.*", "系统日志文件", "Windows系统运行日志", "系统垃圾", 30),
                (catRoot, "*.*", "证书缓存", "系统证书验证缓存文件", "系统垃圾", 0),
                (tempPath, "*.tmp", "临时文件(.tmp)", "应用程序产生的临时文件", "用户垃圾", 0),
                (tempPath, "*.log", "临时日志(.log)", "应用程序产生的日志", "用户垃圾", 7),
                (tempPath, "*.bak", "备份文件(.bak)", "应用程序产生的备份", "用户垃圾", 7),
                (tempPath, "*.old", "旧版本文件(.old)", "更新后遗留的旧文件", "用户垃圾", 7),
                (appLogs, "*.log", "应用日志文件", "各类应用程序的日志", "用户垃圾", 30),
            };

            foreach (var (dir, pattern, label, desc, category, days) in diskCItems)
            {
                try
                {
                    long size = 0;
                    // A missing folder leaves the size at 0 but the row is still added.
                    if (Directory.Exists(dir))
                    {
                        var files = GetFilesToDeleteForSlide(dir, pattern, days);
                        foreach (var f in files)
                        {
                            try { if (File.Exists(f)) size += new FileInfo(f).Length; } catch { }
                        }
                    }
                    items.Add(new SlideCleanItem { Label = label, Description = desc, SizeBytes = size, Category = category, IsChecked = false });
                }
                catch
                {
                    // Same row with 0 bytes, so a failing target still appears in the list.
                    items.Add(new SlideCleanItem { Label = label, Description = desc, SizeBytes = 0, Category = category, IsChecked = false });
                }
            }

            Dispatcher.Invoke(() =>
            {
                // A scan that ends after another panel was opened is dropped, so its rows never
                // replace that panel's.
                if (_currentSlideType != "DiskC") return;
                // The new list replaces the old one whole; RenderSlideItems then discards the
                // cards bound to the previous rows.
                _slideItems = items;
                RenderSlideItems();
            });
        });
    }

    /// <summary>
    /// Builds one row for each of the fourteen targets, in list order, with the same ages as
    /// CalculateCommonCleanSize. Only the profiles target is searched recursively; the rest count
    /// top-level files. Categories are not grouped in the list, so RenderSlideItems repeats a
    /// category header wherever it reappears after another one.
    /// </summary>
    private async Task LoadCommonSlideDataAsync()
    {
        await Task.Run(() =>
        {
            var items = new List<SlideCleanItem>();
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string tempPath = Path.GetTempPath();
            string downloads = Path.Combine(userProfile, "Downloads");

            var commonItems = new List<(string Dir, string Pattern, string Label, string Desc, string Category, int Days)>
            {
                (tempPath, "*.*", "用户临时文件", "Windows和程序产生的临时文件", "系统缓存", 0),
                (Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", "IE浏览器缓存", "Internet Explorer缓存数据", "浏览器缓存", 0),
                (Path.Combine(localAppData, "Microsoft", "Windows", "INetCache"), "*.*", "Windows缓存", "系统IE缓存文件", "系统缓存", 0),
                (Path.Combine(localAppData, "Google", "Chrome", "User Data", "Default", "Cache"), "*.*", "Chrome浏览器缓存", "Google Chrome缓存数据", "浏览器缓存", 0),
                (Path.Combine(localAppData, "Microsoft", "Edge", "User Data", "Default", "Cache"), "*.*", "Edge浏览器缓存", "Microsoft Edge缓存数据", "浏览器缓存", 0),
                (Path.Combine(localAppData, "Mozilla", "Firefox", "Profiles"), "*.*", "Firefox浏览器缓存", "Mozilla Firefox缓存", "浏览器缓存", 0),
                (Path.Combine(localAppData, "Microsoft", "Windows", "Media Player"), "*.*", "Media Player缓存", "Windows媒体播放器缓存", "多媒体缓存", 30),
                (Path.Combine(appData, "Microsoft", "Windows", "Recent"), "*.*", "最近文件记录", "最近打开的文档记录", "用户文件", 30),
                (tempPath, "*.tmp", "临时文件(.tmp)", "程序产生的临时文件", "临时文件", 0),
                (tempPath, "*.bak", "备份文件(.bak)", "程序产生的备份数据", "临时文件", 30),
                (tempPath, "*.log", "日志文件(.log)", "程序运行产生的日志", "日志文件", 7),
                (tempPath, "*.old", "旧文件(.old)", "更新后遗留的旧版本文件", "临时文件", 7),
                (localAppData, "*.log", "应用日志文件", "应用程序运行日志", "日志文件", 30),
                (downloads, "*.tmp", "下载临时文件", "下载目录中的临时文件", "用户文件", 0),
            };

            foreach (var (dir, pattern, label, desc, category, days) in commonItems)
            {
                try
                {
                    long size = 0;
                    if (Directory.Exists(dir))
                    {
                        // Choosing the depth by label ties this line to the label text above; the
                        // card estimate makes the same choice through its Recursive flag.
                        var option = label == "Firefox浏览器缓存" ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                        var files = GetFilesToDeleteForSlideRecursive(dir, pattern, days, option);

                        foreach (var f in files)
                        {
                            try { if (File.Exists(f)) size += new FileInfo(f).Length; } catch { }
                        }
                    }
                    items.Add(new SlideCleanItem { Label = label, Description = desc, SizeBytes = size, Category = category, IsChecked = false });
                }
                catch
                {
                    items.Add(new SlideCleanItem { Label = label, Description = desc, SizeBytes = 0, Category = category, IsChecked = false });
                }
            }

            Dispatcher.Invoke(() =>
            {
                if (_currentSlideType != "Common") return;
                _slideItems = items;
                RenderSlideItems();
            });
        });
    }

    /// <summary>
    /// Lists each non-system file of at least 100 MB under six user folders as its own row, largest
    /// first, with FilePath set so the panel clean deletes that exact file. The category comes from
    /// the folder's name through dirNames. Rows start unchecked, so the footer total written after
    /// rendering is 0.
    /// </summary>
    private async Task LoadLargeFileSlideDataAsync()
    {
        await Task.Run(() =>
        {
            var items = new List<SlideCleanItem>();

            // 扫描用户目录的大文件
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string winDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows)) ?? "C:\\";

            // 常用大文件存储目录
            var scanDirs = new List<string>
            {
                Path.Combine(userProfile, "Downloads"),
                Path.Combine(userProfile, "Desktop"),
                Path.Combine(userProfile, "Documents"),
                Path.Combine(userProfile, "Videos"),
                Path.Combine(userProfile, "Pictures"),
                Path.Combine(userProfile, "Music"),
            };

            // 目录名称映射
            var dirNames = new Dictionary<string, string>
            {
                [ "Downloads" ] = "下载文件",
                [ "Desktop" ] = "桌面文件",
                [ "Documents" ] = "文档文件",
                [ "Videos" ] = "视频文件",
                [ "Pictures" ] = "图片文件",
                [ "Music" ] = "音乐文件",
            };

            foreach (var dir in scanDirs)
            {
                try
                {
                    if (!Directory.Exists(dir)) continue;

                    // Path.GetFileName of a folder path gives its last segment, such as "Videos",
                    // which is the dirNames key.
                    string dirName = Path.GetFileName(dir);
                    string category = dirNames.ContainsKey(dirName) ? dirNames[dirName] : "其他文件";

                    // 扫描大文件
                    foreach (var file in Directory.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories))
                    {
                        try
                        {
                            var fileInfo = new FileInfo(file);
                            // Same threshold as CalculateLargeFilesSize: files of 104,857,600
                            // bytes and above are listed.
                            if (fileInfo.Length < 100 * 1024 * 1024) continue; // 小于100MB不列出

                            // 检查是否可以删除
                            var attrs = fileInfo.Attributes;
                            // System-attribute files are never listed, so they cannot be selected
                            // for deletion here.
                            if ((attrs & FileAttributes.System) == FileAttributes.System) continue;

                            // 格式化显示：使用~代表用户目录
                            string displayPath = file;
                            if (file.StartsWith(userProfile))
                            {
                                displayPath = "~" + file.Substring(userProfile.Length);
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

            // 按大小降序排列
            items = items.OrderByDescending(i => i.SizeBytes).ToList();

            Dispatcher.Invoke(() =>
            {
                if (_currentSlideType != "LargeFile") return;
                _slideItems = items;
                RenderSlideItems();
                // 计算并更新总大小显示
                var total = GetCheckedSize();
                UpdateSlideTotalSize(total);
            });
        });
    }

    /// <summary>
    /// Reads uninstall entries from both registry paths of the local machine hive into rows whose
    /// FilePath holds the entry's UninstallString, the command ExecuteSlideCleanAsync later
    /// launches. Entries without a DisplayName are skipped and a missing EstimatedSize gives a
    /// 0-byte row. Rows are sorted by category, then by name.
    /// </summary>
    private async Task LoadSoftwareUninstallDataAsync()
    {
        await Task.Run(() =>
        {
            var items = new List<SlideCleanItem>();

            // 从注册表获取卸载程序列表
            var regPaths = new List<string>
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            foreach (var regPath in regPaths)
            {
                try
                {
                    // Each path is opened read-only and disposed by the using block; a missing
                    // path is skipped.
                    using (var key = Registry.LocalMachine.OpenSubKey(regPath))
                    {
                        if (key == null) continue;

                        foreach (var subKeyName in key.GetSubKeyNames())
                        {
                            try
                            {
                                using (var subKey = key.OpenSubKey(subKeyName))
                                {
                                    if (subKey == null) continue;

                                    var displayName = subKey.GetValue("DisplayName") as string;
                                    var displayVersion = subKey.GetValue("DisplayVersion") as string;
                                    var publisher = subKey.GetValue("Publisher") as string;
                                    var uninstallString = subKey.GetValue("UninstallString") as string;

                                    // Same filter as CalculateUninstallSize, so the card and the
                                    // panel consider the same entries.
                                    if (string.IsNullOrEmpty(displayName)) continue;

                                    long size = 0;
                                    var estimatedSize = subKey.GetValue("EstimatedSize");
                                    // Treated as kilobytes when it arrives as int; 1024L keeps the
                                    // product in long arithmetic.
                                    if (estimatedSize is int s) size = s * 1024L;

                                    // Description joins version and publisher, then trims: version
                                    // 1.2 with publisher P gives "版本 1.2 - P", a publisher alone
                                    // gives "- P", neither gives an empty string. Category is 系统软件
                                    // when the publisher contains "Microsoft" (case-sensitive),
                                    // otherwise 第三方软件, including when no publisher is set.
                                    items.Add(new SlideCleanItem
                                    {
                                        Label = displayName,
                                        Description = ((string.IsNullOrEmpty(displayVersion) ? "" : $"版本 {displayVersion}") + " " +
                                                      (string.IsNullOrEmpty(publisher) ? "" : $"- {publisher}")).Trim(),
                                        SizeBytes = size,
                                        Category = publisher?.Contains("Microsoft") == true ? "系统软件" : "第三方软件",
                                        IsChecked = false,
                                        FilePath = uninstallString
                                    });
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }

            // 按分类和名称排序
            items = items.OrderBy(i => i.Category).ThenBy(i => i.Label).ToList();

            Dispatcher.Invoke(() =>
            {
                if (_currentSlideType != "SoftwareUninstall") return;
                _slideItems = items;
                RenderSlideItems();
                // 计算可释放的总空间
                var total = GetCheckedSize();
                UpdateSlideTotalSize(total);
            });
        });
    }

    /// <summary>
    /// Rebuilds the whole panel from _slideItems: clears every child, adds a category header where
    /// the category changes and one card per row in list order, and finally writes the checked
    /// total to the footer.
    /// </summary>
    private void RenderSlideItems()
    {
        // Without the panel element nothing is drawn and the footer is not updated.
        if (_slideItemsPanel == null) return;

        _slideItemsPanel.Children.Clear();
        long totalSize = 0;
        // A header is added wherever the category changes, starting with the first item. Only
        // the two C-drive categories are ranked; their index sets the header's top margin.
        string? lastCategory = null;
        string[] categoryOrder = { "系统垃圾", "用户垃圾" };

        foreach (var item in _slideItems)
        {
            // Array.IndexOf returns -1 for categories outside the array, which covers the common,
            // large-file and uninstall categories.
            int catIndex = Array.IndexOf(categoryOrder, item.Category);
            if (item.Category != lastCategory)
            {
                lastCategory = item.Category;
                // Example: a "用户垃圾" header (index 1) gets a 16 px top gap; "系统垃圾" (index 0) and
                // any category at index -1 get none.
                var catLabel = new TextBlock
                {
                    Text = item.Category,
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CA3AF")),
                    Margin = new Thickness(0, catIndex > 0 ? 16 : 0, 0, 8)
                };
                _slideItemsPanel.Children.Add(catLabel);
            }

            var card = CreateSlideItemCard(item);
            _slideItemsPanel.Children.Add(card);
            if (item.IsChecked)
                totalSize += item.SizeBytes;
        }

        // After a full redraw this shows the size of the checked rows, as a checkbox change does.
        UpdateSlideTotalSize(totalSize);
    }

    /// <summary>
    /// Builds a 68 px card with three columns: a 36 px checkbox, the label and description
    /// stretching in the middle, and a size badge sized to its content. The row object is stored in
    /// both the card's and the checkbox's Tag; SlideItemCheck_Changed uses the checkbox's Tag to
    /// update the row.
    /// </summary>
    private Border CreateSlideItemCard(SlideCleanItem item)
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(12),
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
            Margin = new Thickness(0, 0, 0, 8),
            Padding = new Thickness(0),
            Cursor = Cursors.Hand,
            Height = 68,
            Tag = item
        };

        border.Effect = new System.Windows.Media.Effects.DropShadowEffect
        {
            BlurRadius = 4,
            ShadowDepth = 1,
            Color = (Color)ColorConverter.ConvertFromString("#E5E7EB"),
            Opacity = 0.5
        };

        var grid = new Grid { Margin = new Thickness(14, 0, 14, 0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Shows checked only if the row is checked and has a nonzero size, so a checked 0-byte row
        // renders unchecked. IsChecked is set in the initializer before the handlers are attached
        // below, so building the card raises no change event.
        var checkBox = new CheckBox
        {
            IsChecked = item.IsChecked && item.SizeBytes > 0,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Tag = item
        };
        // Both events go to one handler, which reads the new state from the checkbox itself.
        checkBox.Checked += SlideItemCheck_Changed;
        checkBox.Unchecked += SlideItemCheck_Changed;
        Grid.SetColumn(checkBox, 0);

        var textPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
        textPanel.Children.Add(new TextBlock
        {
            Text = item.Label,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F2937")),
            Margin = new Thickness(0, 0, 0, 3)
        });
        textPanel.Children.Add(new TextBlock
        {
            Text = item.Description,
            FontSize = 11,
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CA3AF"))
        });
        Grid.SetColumn(textPanel, 1);

        grid.Children.Add(checkBox);
        grid.Children.Add(textPanel);

        // Rows of 0 bytes get no badge; FormattedSize comes from the row type.
        if (item.SizeBytes > 0)
        {
            var sizeBorder = new Border
            {
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0F2FE")),
                Padding = new Thickness(10, 4, 10, 4),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = item.FormattedSize,
                    FontSize = 13,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0284C7"))
                }
            };
            Grid.SetColumn(sizeBorder, 2);
            grid.Children.Add(sizeBorder);
        }

        border.Child = grid;
        return border;
    }

    /// <summary>
    /// Copies the checkbox state into its row, then recomputes the footer from all rows and resyncs
    /// the select-all box.
    /// </summary>
    private void SlideItemCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox cb && cb.Tag is SlideCleanItem item)
        {
            // IsChecked is bool?; an indeterminate null is stored as false.
            item.IsChecked = cb.IsChecked ?? false;
            UpdateSlideTotalSize(GetCheckedSize());
            UpdateSelectAllCheckBox();
        }
    }

    /// <summary>
    /// Only rows with a nonzero size decide the state: all checked gives true, none gives false, a
    /// mix gives null (indeterminate). With no sized rows both tests are vacuously true and the box
    /// shows checked. Whenever it writes true or false every sized row already holds that value, so
    /// applying it to the rows again changes no flags.
    /// </summary>
    private void UpdateSelectAllCheckBox()
    {
        var sizedItems = _slideItems.Where(i => i.SizeBytes > 0);
        // sizedItems is a deferred query, evaluated once by each All call.
        bool allChecked = sizedItems.All(i => i.IsChecked);
        bool allUnchecked = sizedItems.All(i => !i.IsChecked);

        _slideSelectAll.IsChecked = allChecked ? true : (allUnchecked ? false : (bool?)null);
    }

    /// <summary>
    /// Applies a definite select-all state to every row with a nonzero size and redraws; 0-byte
    /// rows keep their flag. An indeterminate value, which UpdateSelectAllCheckBox sets for mixed
    /// selections, is ignored so it does not reset the rows.
    /// </summary>
    private void SlideSelectAll_Changed(object sender, RoutedEventArgs e)
    {
        if (_slideSelectAll == null || _slideItems == null) return;
        if (_slideSelectAll.IsChecked == true || _slideSelectAll.IsChecked == false)
        {
            bool checkAll = _slideSelectAll.IsChecked == true;
            foreach (var item in _slideItems)
            {
                if (item.SizeBytes > 0)
                    item.IsChecked = checkAll;
            }
            // A full redraw rebuilds every card from the updated flags and sets the footer to the
            // checked total.
            RenderSlideItems();
        }
    }

    /// <summary>
    /// Sums every checked row; checked 0-byte rows add nothing.
    /// </summary>
    private long GetCheckedSize()
    {
        return _slideItems.Where(i => i.IsChecked).Sum(i => i.SizeBytes);
    }

    /// <summary>
    /// The footer switches to GB at 1024 MB while the button label always shows MB. Example:
    /// 3,221,225,472 bytes is 3072 MB, giving "共 3.0 GB" and "立即清理 (3072.0 MB)"; 0 bytes gives "共
    /// 0.0 MB" and the bare button label.
    /// </summary>
    private void UpdateSlideTotalSize(long totalBytes)
    {
        double totalMb = totalBytes / (1024.0 * 1024.0);
        if (totalMb >= 1024)
            _slideTotalSize.Text = $"共 {totalMb / 1024.0:F1} GB";
        else
            _slideTotalSize.Text = $"共 {totalMb:F1} MB";

        _slideCleanButtonText.Text = totalBytes > 0 ? $"立即清理 ({totalMb:F1} MB)" : "立即清理";
    }

    /// <summary>
    /// Takes a snapshot of the checked rows with a nonzero size, so later checkbox changes do not
    /// affect the run. With none selected it shows a notification and keeps the panel open.
    /// Otherwise it waits for the panel to slide out, shows the overlay, creates the shared token
    /// source and starts ExecuteSlideCleanAsync without awaiting it; that method restores the UI
    /// and disposes the source.
    /// </summary>
    private async void SlidePanel_Clean_Click(object sender, RoutedEventArgs e)
    {
        var checkedItems = _slideItems.Where(i => i.IsChecked && i.SizeBytes > 0).ToList();

        // A selection made only of 0-byte rows also lands here, since they were filtered out
        // above.
        if (checkedItems.Count == 0)
        {
            // 显示通知
            await ShowNotificationAsync("没有可清理的项目", "请先选择要清理的内容");
            return;
        }

        // Awaited, so the overlay appears only after the panel has closed.
        await CloseSlidePanelAsync();
        _cleanButton.IsEnabled = false;
        _progressOverlay.Visibility = Visibility.Visible;
        _cleanProgress.Value = 0;
        // Only "Common" has its own label; every other panel type uses the C-drive wording.
        string cleanLabel = _currentSlideType == "Common" ? "常用项" : "C盘";
        _cleanProgressText.Text = $"正在清理{cleanLabel}垃圾...";

        _cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = _cancellationTokenSource.Token;

        // The handler returns right after starting the run; the discard marks the unobserved task.
        _ = ExecuteSlideCleanAsync(checkedItems, cancellationToken);
    }

    /// <summary>
    /// For the uninstall panel it launches each selected entry's uninstall command and returns. For
    /// the others it rebuilds each row's file list from its Label, deletes those files on a pool
    /// thread over 0 to 80 of the bar, runs the recycle bin and DNS steps for the C-drive panel,
    /// refreshes the three displays and sets the completion status. The finally hides the overlay,
    /// re-enables the button and disposes the token source on every path.
    /// </summary>
    private async Task ExecuteSlideCleanAsync(List<SlideCleanItem> checkedItems, CancellationToken token)
    {
        int cleanedFiles = 0;
        int skippedFiles = 0;
        long totalCleanedBytes = 0;

        try
        {
            // 软件卸载特殊处理：启动卸载进程而不是删除文件
            if (_currentSlideType == "SoftwareUninstall")
            {
                // Cancellation is checked only between entries; an uninstaller already started
                // keeps running.
                foreach (var item in checkedItems)
                {
                    token.ThrowIfCancellationRequested();

                    await Dispatcher.InvokeAsync(() =>
                    {
                        _cleanProgressText.Text = $"正在卸载{item.Label}...";
                    });

                    try
                    {
                        // An entry without an UninstallString is passed over and counted neither
                        // as launched nor as skipped.
                        if (!string.IsNullOrEmpty(item.FilePath))
                        {
                            // 解析卸载命令
                            string uninstallCmd = item.FilePath;
                            string arguments = "";

                            // 处理引号包裹的路径
                            if (uninstallCmd.StartsWith("\"") && uninstallCmd.Contains("\" "))
                            {
                                int endQuote = uninstallCmd.IndexOf("\" ", StringComparison.Ordinal);
                                uninstallCmd = uninstallCmd.Substring(1, endQuote - 1);
                                arguments = item.FilePath.Substring(endQuote + 2);
                            }
                            else if (uninstallCmd.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase) is var exeEnd and > 0)
                            {
                                // 不带引号的命令，如 C:\Program Files\App\uninstall.exe /S 或 msiexec.exe /x{GUID}
                                uninstallCmd = item.FilePath[..(exeEnd + 4)];
                                arguments = item.FilePath[(exeEnd + 5)..];
                            }
                            else if (uninstallCmd.Contains(".msi") || uninstallCmd.Contains("MsiExec"))
                            {
                                // MSI卸载
                                if (uninstallCmd.Contains("MsiExec"))
                                {
                                    // Reached only when neither form above matched. Text
                                    // containing MsiExec becomes FileName MsiExec.exe with
                                    // "MsiExec.exe " removed from the arguments; text that only
                                    // mentions .msi keeps the whole string as FileName with empty
                                    // arguments.
                                    uninstallCmd = "MsiExec.exe";
                                    arguments = item.FilePath.Replace("MsiExec.exe ", "");
                                }
                            }

                            // 启动卸载程序
                            using var proc = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                            {
                                FileName = uninstallCmd,
                                Arguments = arguments,
                                UseShellExecute = true,
                                CreateNoWindow = false
                            });
                            // With UseShellExecute true the command goes through the shell and is
                            // not waited on, so this counts started uninstallers, not finished
                            // ones. Any exception while starting counts the entry as skipped.
                            cleanedFiles++;
                        }
                    }
                    catch
                    {
                        skippedFiles++;
                    }
                }

                await Dispatcher.InvokeAsync(() =>
                {
                    _cleanProgressText.Text = "卸载程序已启动，请按照向导完成卸载";
                });

                await Task.Delay(2000);

                // Here skippedFiles counts entries whose launch threw, not files.
                string uninstallResultMessage = $"已启动 {cleanedFiles} 个软件的卸载程序";
                if (skippedFiles > 0)
                {
                    uninstallResultMessage += $"\n{skippedFiles} 个软件卸载失败";
                }

                await Dispatcher.InvokeAsync(() =>
                {
                    _cleanProgress.Value = 100;
                    _cleanProgressText.Text = "卸载程序已启动";
                });

                await Task.Delay(1000);

                // The dialog is modal; the overlay is hidden only after it closes.
                Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(uninstallResultMessage, "软件卸载结果");
                });

                await Dispatcher.InvokeAsync(() =>
                {
                    _progressOverlay.Visibility = Visibility.Hidden;
                    _cleanButton.IsEnabled = true;
                });
                // The return below still runs the finally, which hides the overlay again and finds
                // the field already null.
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                return;
            }

            // Example: four rows give 20 points each, so the bar reads 20, 40, 60 and 80, and the
            // C-drive extras continue at 82 and 88. checkedItems is never empty here because the
            // click handler returns early on an empty selection.
            double progressPerItem = 80.0 / checkedItems.Count;
            double currentProgress = 0;

            // The pool thread updates the counters during the loop; they are read only after this
            // await returns.
            await Task.Run(() =>
            {
                foreach (var item in checkedItems)
                {
                    token.ThrowIfCancellationRequested();

                    // Dispatcher.Invoke waits for the UI thread, so the status text names the row
                    // being processed.
                    Dispatcher.Invoke(() =>
                    {
                        _cleanProgressText.Text = $"正在清理{item.Label}...";
                    });

                    List<string> filesToDelete;

                    // Rows are matched to folders by their Label text, so each label in
                    // LoadDiskCSlideDataAsync and LoadCommonSlideDataAsync needs a case here with
                    // the same folder, pattern and age. A label with no case falls to default,
                    // which deletes only a row's FilePath; estimate rows have none, so nothing
                    // would be deleted for them. Deletion uses GetFilesToDelete, which descends
                    // into subfolders and skips files CanDeleteFile rejects, so it can differ from
                    // the top-level size shown on the row.
                    switch (item.Label)
                    {
                        case "Windows临时文件":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp"), "*.*", 0);
                            break;
                        case "Windows更新缓存":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SoftwareDistribution", "Download"), "*.*", 0);
                            break;
                        case "预读取文件":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Prefetch"), "*.pf", 7);
                            break;
                        case "系统日志文件":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "LogFiles"), "*.*", 30);
                            break;
                        case "证书缓存":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32", "catroot2"), "*.*", 0);
                            break;
                        case "临时文件(.tmp)":
                            filesToDelete = GetFilesToDelete(Path.GetTempPath(), "*.tmp", 0);
                            break;
                        case "临时日志(.log)":
                            filesToDelete = GetFilesToDelete(Path.GetTempPath(), "*.log", 7);
                            break;
                        case "备份文件(.bak)":
                            // This label exists in both panels with different ages, 7 days in the
                            // C-drive list and 30 in the common list, so the open panel type picks
                            // the age.
                            filesToDelete = GetFilesToDelete(Path.GetTempPath(), "*.bak", _currentSlideType == "Common" ? 30 : 7);
                            break;
                        case "旧版本文件(.old)":
                            filesToDelete = GetFilesToDelete(Path.GetTempPath(), "*.old", 7);
                            break;
                        case "应用日志文件":
                            filesToDelete = GetFilesToDelete(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "*.log", 30);
                            break;
                        // 常用项标签
                        case "用户临时文件":
                            filesToDelete = GetFilesToDelete(Path.GetTempPath(), "*.*", 0);
                            break;
                        case "IE浏览器缓存":
                            filesToDelete = GetFilesToDelete(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), "*.*", 0);
                            break;
                        case "Windows缓存":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "INetCache"), "*.*", 0);
                            break;
                        case "Chrome浏览器缓存":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default", "Cache"), "*.*", 0);
                            break;
                        case "Edge浏览器缓存":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Edge", "User Data", "Default", "Cache"), "*.*", 0);
                            break;
                        case "Firefox浏览器缓存":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mozilla", "Firefox", "Profiles"), "*.*", 0);
                            break;
                        case "Media Player缓存":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Media Player"), "*.*", 30);
                            break;
                        case "最近文件记录":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent"), "*.*", 30);
                            break;
                        case "日志文件(.log)":
                            filesToDelete = GetFilesToDelete(Path.GetTempPath(), "*.log", 7);
                            break;
                        case "旧文件(.old)":
                            filesToDelete = GetFilesToDelete(Path.GetTempPath(), "*.old", 7);
                            break;
                        case "下载临时文件":
                            filesToDelete = GetFilesToDelete(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"), "*.tmp", 0);
                            break;
                        default:
                            // 处理动态添加的文件项（如大文件清理）
                            if (!string.IsNullOrEmpty(item.FilePath))
                            {
                                // Large-file rows carry the exact path in FilePath; it is deleted
                                // without the age or lock checks of GetFilesToDelete, and a locked
                                // file surfaces as an IOException counted as skipped.
                                filesToDelete = new List<string> { item.FilePath };
                            }
                            else
                            {
                                filesToDelete = new List<string>();
                            }
                            break;
                    }

                    foreach (var file in filesToDelete)
                    {
                        token.ThrowIfCancellationRequested();
                        try
                        {
                            // File.Exists skips paths removed between scan and delete without
                            // counting them.
                            if (File.Exists(file))
                            {
                                var fileInfo = new FileInfo(file);
                                // The size is read before the delete because the file is gone
                                // afterwards, and counted only once the delete has succeeded.
                                var fileSize = fileInfo.Length;
                                File.Delete(file);
                                cleanedFiles++;
                                totalCleanedBytes += fileSize;
                            }
                        }
                        catch (UnauthorizedAccessException) { skippedFiles++; }
                        catch (IOException) { skippedFiles++; }
                        catch { }
                    }

                    currentProgress += progressPerItem;
                    Dispatcher.Invoke(() =>
                    {
                        _cleanProgress.Value = (int)currentProgress;
                    });
                }
            }, token);

            // Checked after the delete task, so a cancel arriving at its very end still skips the
            // extra steps and the refresh.
            token.ThrowIfCancellationRequested();

            // C盘清理额外步骤
            if (_currentSlideType == "DiskC")
            {
                // 清理回收站
                await Dispatcher.InvokeAsync(() =>
                {
                    _cleanProgressText.Text = "正在清理回收站...";
                    // Only the C-drive panel runs the recycle bin and DNS steps, at 82 and 88 on
                    // the bar, with the same commands and 5 s waits as CleanDiskCAsync.
                    _cleanProgress.Value = 82;
                });
                try
                {
                    await Task.Run(() =>
                    {
                        var psi = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "cmd.exe",
                            Arguments = "/c rd /s /q C:\\$Recycle.Bin 2>nul",
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        };
                        using var proc = System.Diagnostics.Process.Start(psi);
                        proc?.WaitForExit(5000);
                    });
                }
                catch { }

                // 清理DNS缓存
                await Dispatcher.InvokeAsync(() =>
                {
                    _cleanProgressText.Text = "正在清理DNS缓存...";
                    _cleanProgress.Value = 88;
                });
                try
                {
                    await Task.Run(() =>
                    {
                        var psi = new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = "ipconfig.exe",
                            Arguments = "/flushdns",
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        };
                        using var proc = System.Diagnostics.Process.Start(psi);
                        proc?.WaitForExit(5000);
                    });
                }
                catch { }
            }

            // 刷新显示
            await Dispatcher.InvokeAsync(() =>
            {
                _cleanProgressText.Text = "正在刷新显示...";
            });

            // Refreshes the headline estimate, the card figures and the disk bar in turn after the
            // deletions.
            await LoadCleanableSizeAsync();
            await LoadSpecialCleanItemsAsync();
            await LoadDiskSpaceInfoAsync();

            Dispatcher.Invoke(() =>
            {
                _cleanProgress.Value = 95;
            });

            var totalCleanedMb = totalCleanedBytes / (1024.0 * 1024.0);
            // Every type other than "Common" gets the C-drive wording, the large-file panel
            // included.
            string cleanLabel = _currentSlideType == "Common" ? "常用项" : "C盘";
            string resultMessage = $"{cleanLabel}清理完成！\n" +
                $"已清理 {cleanedFiles} 个文件，";

            // Example: 1536 MB freed gives "共释放 1.5 GB 空间"; below 1024 MB the figure stays in MB.
            if (totalCleanedMb >= 1024)
            {
                resultMessage += $"共释放 {totalCleanedMb / 1024.0:F1} GB 空间。\n";
            }
            else
            {
                resultMessage += $"共释放 {totalCleanedMb:F1} MB 空间。\n";
            }

            if (skippedFiles > 0)
            {
                resultMessage += $"{skippedFiles} 个文件因被占用或权限不足无法清理。\n";
            }

            if (_currentSlideType == "DiskC")
            {
                resultMessage += "\n提示：部分系统文件需要管理员权限才能删除，\n建议以管理员身份运行程序以获得更好的清理效果。";
            }

            await Dispatcher.InvokeAsync(() =>
            {
                _cleanProgress.Value = 100;
                // The status line always reports megabytes: 1536 MB reads "释放 1536.0 MB".
                _cleanProgressText.Text = $"{cleanLabel}清理完成！释放 {totalCleanedMb:F1} MB";
            });

            // Leaves the completion status up for one second before the finally hides the overlay.
            await Task.Delay(1000);
        }
        catch (OperationCanceledException)
        {
            // Cancellation inside the pool-thread loop ends the awaited task as canceled and lands
            // here; files deleted before it stay deleted and the refresh steps are skipped.
            await Dispatcher.InvokeAsync(() =>
            {
                _cleanProgressText.Text = "操作已取消";
            });
            await Task.Delay(1000);
        }
        finally
        {
            // Runs after every path, including the uninstall branch's early return.
            await Dispatcher.InvokeAsync(() =>
            {
                _progressOverlay.Visibility = Visibility.Hidden;
                _cleanButton.IsEnabled = true;
            });
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }

    /// <summary>
    /// Estimate-side lister: top-level files only, filtered by last write time alone, with no lock
    /// or attribute checks, so its totals include files that GetFilesToDelete would later reject. A
    /// missing folder gives an empty list; an enumeration error returns what was gathered so far.
    /// </summary>
    private List<string> GetFilesToDeleteForSlide(string directory, string searchPattern, int daysOld)
    {
        var result = new List<string>();
        try
        {
            if (!Directory.Exists(directory)) return result;
            var cutoffTime = DateTime.Now.AddDays(-daysOld);

            foreach (var file in Directory.EnumerateFiles(directory, searchPattern, SearchOption.TopDirectoryOnly))
            {
                try
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.LastWriteTime < cutoffTime)
                    {
                        result.Add(file);
                    }
                }
                catch { }
            }
        }
        catch { }
        return result;
    }

    /// <summary>
    /// Slides the notification up from 120 px below over 350 ms, holds it, slides it down over 250
    /// ms and then collapses it. A null or empty message hides the second line.
    /// </summary>
    private async Task ShowNotificationAsync(string title, string? message = null)
    {
        _notificationTitle.Text = title;
        _notificationMessage.Text = message ?? "";
        // The text block gets "" for a null message, while visibility is decided from the original
        // argument.
        _notificationMessage.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        _notificationOverlay.Visibility = Visibility.Visible;

        var animation = new System.Windows.Media.Animation.DoubleAnimation
        {
            From = 120,
            To = 0,
            Duration = TimeSpan.FromMilliseconds(350),
            EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
        };

        _notificationTransform.BeginAnimation(TranslateTransform.YProperty, animation);

        // The hold is counted from the start of the slide-in, so the notification rests fully in
        // place for about 2.15 s.
        await Task.Delay(2500);

        var animationOut = new System.Windows.Media.Animation.DoubleAnimation
        {
            From = _notificationTransform.Y,
            To = 120,
            Duration = TimeSpan.FromMilliseconds(250),
            EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn }
        };

        _notificationTransform.BeginAnimation(TranslateTransform.YProperty, animationOut);

        // 280 ms covers the 250 ms slide-out before the overlay is collapsed.
        await Task.Delay(280);

        // Collapsing takes the overlay out of layout until the next notification.
        _notificationOverlay.Visibility = Visibility.Collapsed;
    }
}
