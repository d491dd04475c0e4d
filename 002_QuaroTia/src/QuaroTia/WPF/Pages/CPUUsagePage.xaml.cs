/*
 * Shows overall CPU load, clock speed and a ranked list of the 50 processes using the most CPU,
 * with search and a button to end a process. When the page loads it records each process's total
 * processor time, waits 500 ms, and then works out each process's share from the change in that
 * time over the elapsed wall-clock time. A 2-second DispatcherTimer repeats the refresh while the
 * page is loaded. The dictionary of previous CPU times and the timestamp of the last sample are
 * shared by pre-sampling, refresh, cleanup and ending a process. Every refresh empties and refills
 * the Processes collection, and a filter on its default view applies the search text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Windows;
using QuaroTia.WPF.Windows.Dialogs;

namespace QuaroTia.WPF.Pages
{
    /// <summary>
    /// CPU 使用率监控页面
    /// 实时监控CPU使用情况和进程列表
    /// </summary>
    public partial class CPUUsagePage : Page, INotifyPropertyChanged
    {
        private int _cpuUsage;
        private double _cpuFrequency;
        private int _processCount;
        /// <summary>
        /// This is the divisor in the per-process formula, so a process that fully uses one of 8
        /// logical processors shows 12.5%.
        /// </summary>
        private int _cpuCoreCount = Environment.ProcessorCount; // 使用逻辑处理器数量，与任务管理器一致
        /// <summary>
        /// Created on first use in UpdateCPUStatus and disposed in Unloaded, so it is rebuilt and
        /// primed again each time the page is shown.
        /// </summary>
        private PerformanceCounter? _cpuCounter;
        /// <summary>
        /// Null until the first refresh after Loaded finishes, and set back to null in Unloaded.
        /// </summary>
        private DispatcherTimer? _updateDispatcherTimer;
        /// <summary>
        /// Maps a process ID to its TotalProcessorTime ticks at the previous sample.
        /// PreSampleProcessCpuTime and LoadProcesses write to it; CleanupStaleProcessEntries and
        /// EndProcess remove from it.
        /// </summary>
        private Dictionary<int, long> _lastProcessCpuTime = new();
        /// <summary>
        /// MinValue means no sample has been taken yet, and LoadProcesses then reports 0% for every
        /// process.
        /// </summary>
        private DateTime _lastSampleTime = DateTime.MinValue;

        /// <summary>
        /// CPU 使用率百分比
        /// </summary>
        public int CPUUsage
        {
            get => _cpuUsage;
            // The setter also raises CpuUsageColor because that getter has no backing field and is
            // derived from CPUUsage.
            set
            {
                if (_cpuUsage != value)
                {
                    _cpuUsage = value;
                    OnPropertyChanged(nameof(CPUUsage));
                    OnPropertyChanged(nameof(CpuUsageColor));
                }
            }
        }

        /// <summary>
        /// CPU 使用率颜色（根据使用率变化）
        /// </summary>
        public SolidColorBrush CpuUsageColor
        {
            get
            {
                // For example, 29 gives green, 30 to 69 give orange, and 70 or more gives red. A
                // new brush is created on each read.
                return CPUUsage switch
                {
                    < 30 => new SolidColorBrush(Color.FromRgb(16, 185, 129)),  // 绿色
                    < 70 => new SolidColorBrush(Color.FromRgb(245, 158, 11)),  // 橙色
                    _ => new SolidColorBrush(Color.FromRgb(239, 68, 68))       // 红色
                };
            }
        }

        /// <summary>
        /// CPU 核心数量
        /// </summary>
        public int CpuCoreCount { get; } = Environment.ProcessorCount;

        /// <summary>
        /// CPU 频率（GHz）
        /// </summary>
        public double CPUFrequency
        {
            get => _cpuFrequency;
            set
            {
                if (_cpuFrequency != value)
                {
                    _cpuFrequency = value;
                    OnPropertyChanged(nameof(CPUFrequency));
                }
            }
        }

        /// <summary>
        /// 进程数量
        /// </summary>
        public int ProcessCount
        {
            get => _processCount;
            set
            {
                if (_processCount != value)
                {
                    _processCount = value;
                    OnPropertyChanged(nameof(ProcessCount));
                }
            }
        }

        private string _searchText = "";
        /// <summary>
        /// 搜索文本
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            // Assigning a new value reapplies the view filter at once, so the list narrows as the
            // text changes.
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    ApplyFilter();
                }
            }
        }

        /// <summary>
        /// Emptied and refilled on every refresh, so bindings receive a reset followed by one add
        /// per row.
        /// </summary>
        public ObservableCollection<CPUProcessInfo> Processes { get; } = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CPUUsagePage()
        {
            InitializeComponent();
            // The XAML binds directly to this page's properties.
            DataContext = this;
            Loaded += CPUUsagePage_Loaded;
            Unloaded += CPUUsagePage_Unloaded;
        }

        private async void CPUUsagePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Two samples are needed because a per-process percentage is a difference between two
            // cumulative CPU times.
            ShowLoadingState();

            // 第一次采样：获取所有进程的初始 CPU 时间
            PreSampleProcessCpuTime();

            // 等待一小段时间让 CPU 时间产生差异（500ms 足够且不会太长）
            await Task.Delay(500);

            // Unloaded during the wait: no timer is started for a page that is gone; Loaded
            // starts it when the page is shown again.
            if (!IsLoaded)
                return;

            // 第二次采样：计算真实的 CPU 使用率
            RefreshData();

            HideLoadingState();

            // 启动定时器 - 使用更短的间隔以实现实时刷新（2 秒）
            _updateDispatcherTimer = new DispatcherTimer();
            // Each tick's percentages are averaged over roughly the 2 seconds since the previous
            // tick.
            _updateDispatcherTimer.Interval = TimeSpan.FromSeconds(2);
            _updateDispatcherTimer.Tick += OnUpdateTimerTick;
            _updateDispatcherTimer.Start();
        }

        private void ShowLoadingState()
        {
            // 首次加载时不显示额外的加载状态
        }

        private void HideLoadingState()
        {
            // 首次加载时不显示额外的加载状态
        }

        /// <summary>
        /// The CPU-time dictionary is kept here; when the page returns, Loaded pre-samples again
        /// and overwrites the entries.
        /// </summary>
        private void CPUUsagePage_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_updateDispatcherTimer is not null)
            {
                _updateDispatcherTimer.Stop();
                _updateDispatcherTimer.Tick -= OnUpdateTimerTick;
                _updateDispatcherTimer = null;
            }

            _cpuCounter?.Dispose();
            _cpuCounter = null;
        }

        /// <summary>
        /// Cleanup runs after the refresh, so entries just written for live processes survive and
        /// only IDs absent from the current process list are dropped.
        /// </summary>
        private void OnUpdateTimerTick(object? sender, EventArgs e)
        {
            RefreshData();
            CleanupStaleProcessEntries();
        }

        /// <summary>
        /// 预采样：获取所有进程的初始 CPU 时间戳
        /// 这样第二次刷新时才能计算出有效的 CPU 使用率
        /// </summary>
        private void PreSampleProcessCpuTime()
        {
            try
            {
                var processes = Process.GetProcesses();
                foreach (var proc in processes)
                {
                    try
                    {
                        // HasExited and TotalProcessorTime can throw for protected processes, and
                        // the inner catch skips just that process.
                        if (!proc.HasExited)
                        {
                            _lastProcessCpuTime[proc.Id] = proc.TotalProcessorTime.Ticks;
                        }
                    }
                    catch
                    {
                        // 忽略无法访问的进程
                    }
                    finally
                    {
                        // Each Process handle is released in finally, whether or not reading it
                        // succeeded.
                        proc.Dispose();
                    }
                }
                // Stamped after the loop; the next LoadProcesses divides by the wall time elapsed
                // since this point.
                _lastSampleTime = DateTime.Now;
            }
            catch { }
        }

        /// <summary>
        /// 清理已退出进程的缓存条目，防止字典无限增长导致内存泄漏
        /// </summary>
        private void CleanupStaleProcessEntries()
        {
            // Any dictionary key missing from this set is removed; for example, an entry for ID
            // 1234 is dropped once that process has exited.
            var allProcessIds = Process.GetProcesses()
                .Select(p => p.Id)
                .ToHashSet();

            var staleKeys = _lastProcessCpuTime.Keys
                .Where(id => !allProcessIds.Contains(id))
                .ToList();

            foreach (var id in staleKeys)
                _lastProcessCpuTime.Remove(id);
        }

        private void RefreshData()
        {
            // Overall status is updated first; the process list follows and advances the shared
            // sampling timestamp.
            UpdateCPUStatus();
            LoadProcesses();
        }

        private void UpdateCPUStatus()
        {
            try
            {
                // 确保 PerformanceCounter 已初始化（每次都确保状态正确）
                if (_cpuCounter is null)
                {
                    // "_Total" is the instance that combines all processors.
                    _cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                    // PerformanceCounter 首次调用需要预热，NextValue() 的第一次调用返回 0 或不可用值
                    _cpuCounter.NextValue();
                }

                // 获取 CPU 使用率并四舍五入为整数
                int cpuUsageValue = (int)Math.Round(_cpuCounter.NextValue());

                // 边界检查：确保值在 0-100 范围内
                if (cpuUsageValue < 0)
                    cpuUsageValue = 0;
                else if (cpuUsageValue > 100)
                    cpuUsageValue = 100;

                // The setter notifies bindings only when the rounded value actually changes.
                CPUUsage = cpuUsageValue;

                // 获取 CPU 频率
                CPUFrequency = GetCPUFrequency();
            }
            catch
            {
                // 如果 PerformanceCounter 失败，显示 0 而不是编造的数值
                CPUUsage = 0;

                // 频率同样显示 0，不显示错误（这不是关键功能）
                CPUFrequency = 0;
            }
        }

        /// <summary>
        /// Returns the first Win32_Processor row's CurrentClockSpeed, which is in MHz, divided by
        /// 1000; for example, 3600 gives 3.6 GHz. It returns 0 on failure or when the query returns
        /// no rows.
        /// </summary>
        private double GetCPUFrequency()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("select CurrentClockSpeed from Win32_Processor");
                foreach (ManagementObject obj in searcher.Get())
                {
                    return Convert.ToDouble(obj["CurrentClockSpeed"]) / 1000.0;
                }
            }
            catch { }
            return 0;
        }

        private void LoadProcesses()
        {
            // Cleared before the try, so if enumeration fails the list stays empty and the catch
            // sets ProcessCount to 0.
            Processes.Clear();

            try
            {
                var processes = Process.GetProcesses();
                var processList = new List<CPUProcessInfo>();
                // One timestamp is used for every process in this pass, so all processes share the
                // same interval length.
                var currentTime = DateTime.Now;

                foreach (var proc in processes)
                {
                    try
                    {
                        // Exited processes are skipped; their dictionary entries remain until
                        // CleanupStaleProcessEntries runs.
                        if (proc.HasExited) continue;

                        // 计算 CPU 使用率：基于进程CPU时间和系统逻辑处理器数量（与任务管理器一致）
                        long currentCpuTime = proc.TotalProcessorTime.Ticks;
                        double cpuPercent = 0;

                        // Both conditions must hold, or the process shows 0% this pass. Example: a
                        // rise of 4,000,000 ticks (0.4 s of CPU) over 2 s on 8 logical processors
                        // gives 0.4 / 2 / 8 × 100 = 2.5%.
                        if (_lastProcessCpuTime.TryGetValue(proc.Id, out long lastTime) && _lastSampleTime != DateTime.MinValue)
                        {
                            // 计算两次采样之间的 CPU 时间差（秒）
                            double timeDiff = (currentTime - _lastSampleTime).TotalSeconds;
                            if (timeDiff > 0)
                            {
                                // 单个进程的 CPU 使用率（与任务管理器计算方式一致）
                                // 注意：某个进程可能占用 100% CPU（单个核心满载），这在任务管理器中也会显示
                                cpuPercent = ((currentCpuTime - lastTime) / (double)TimeSpan.TicksPerSecond / timeDiff / _cpuCoreCount) * 100;
                            }
                        }
                        // Stored even when no percentage could be computed, so a newly seen
                        // process gets a baseline for the next pass.
                        _lastProcessCpuTime[proc.Id] = currentCpuTime;

                        // WorkingSet64 is in bytes; for example, 536,870,912 bytes becomes 0.5 GB.
                        double memoryGB = proc.WorkingSet64 / 1024.0 / 1024.0 / 1024.0;

                        var processInfo = new CPUProcessInfo
                        {
                            ProcessId = proc.Id,
                            Name = proc.ProcessName,
                            CPUUsagePercent = Math.Round(cpuPercent, 1),
                            MemoryUsageGB = Math.Round(memoryGB, 2)
                        };

                        // 尝试获取进程图标
                        try
                        {
                            // An icon failure does not drop the row; GetProcessIcon itself already
                            // falls back to the default icon.
                            processInfo.Icon = GetProcessIcon(proc);
                        }
                        catch
                        {
                            // 如果获取图标失败，不使用图标
                        }

                        // If any earlier property read throws, the outer catch leaves that process
                        // out of the list entirely.
                        processList.Add(processInfo);
                    }
                    catch { }
                    finally
                    {
                        proc.Dispose();
                    }
                }

                // Set to the time captured before the loop, which matches the moment the stored
                // tick values describe.
                _lastSampleTime = currentTime;

                // 按 CPU 使用率排序（降序）
                var sortedProcesses = processList
                    .OrderByDescending(p => p.CPUUsagePercent)
                    .Take(50)
                    .ToList();

                // 设置排名和颜色
                for (int i = 0; i < sortedProcesses.Count; i++)
                {
                    var p = sortedProcesses[i];
                    // Ranks are 1-based after the sort; OrderByDescending is stable, so ties keep
                    // their enumeration order.
                    p.Rank = i + 1;
                    p.CpuUsageColor = GetCpuUsageBrush(p.CPUUsagePercent);
                    Processes.Add(p);
                }

                // This counts the listed rows, which are capped at 50, not every process on the
                // system.
                ProcessCount = Processes.Count;
                // Reapplied so the current search text also filters the newly added rows.
                ApplyFilter();
            }
            catch (Exception ex)
            {
                CustomDialogWindow.ShowDialog(
                    LocalizedStrings.Get("Common_Mistake"),
                    LocalizedStrings.Format("Common_LoadingProcessFailedValue", ex.Message));
                ProcessCount = 0;
            }
        }

        /// <summary>
        /// MainModule can throw, for example when access is denied. That exception, an empty path,
        /// or a null icon all end in the default icon.
        /// </summary>
        private BitmapImage? GetProcessIcon(Process process)
        {
            // 尝试获取进程的主窗口图标
            try
            {
                using var icon = System.Drawing.Icon.ExtractAssociatedIcon(process.MainModule?.FileName ?? "");
                if (icon is not null)
                {
                    using var bitmap = icon.ToBitmap();
                    var bitmapImage = new BitmapImage();
                    using (var memory = new MemoryStream())
                    {
                        // The image is encoded to PNG in memory. OnLoad makes EndInit decode it
                        // fully, so the stream can be disposed afterwards, and Freeze makes the
                        // image immutable.
                        bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        memory.Position = 0;

                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = memory;
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                    }
                    return bitmapImage;
                }
            }
            catch { }

            // 如果获取不到图标，创建一个默认的应用图标
            return GetDefaultAppIcon();
        }

        /// <summary>
        /// Builds a new frozen image from the system application icon on each call, using the same
        /// PNG round trip as GetProcessIcon.
        /// </summary>
        private BitmapImage? GetDefaultAppIcon()
        {
            // 创建一个简单的默认图标 (使用系统的应用程序图标)
            using var bitmap = System.Drawing.SystemIcons.Application.ToBitmap();
            var bitmapImage = new BitmapImage();
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;

                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
            }
            return bitmapImage;
        }

        // ==================== 事件处理 ====================

        private void _backButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigates by finding the frame named _rootFrame; if the page is not hosted in a
            // MainWindow, nothing happens.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                var frame = mainWindow.FindName("_rootFrame") as Frame;
                frame?.Navigate(new DeviceStatusPage());
            }
        }

        /// <summary>
        /// A manual refresh uses a fresh 300 ms baseline, so its percentages cover that short
        /// window instead of the timer's 2-second interval.
        /// </summary>
        private async void _refreshButton_Click(object sender, RoutedEventArgs e)
        {
            ShowLoadingState();

            // 手动刷新时也需要重新采样
            PreSampleProcessCpuTime();

            // 等待一小段时间让 CPU 时间产生差异
            await Task.Delay(300);

            // 重新刷新数据
            RefreshData();

            HideLoadingState();
        }

        private void _endProcessButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Tag 绑定的是 ProcessId 字段（在 XAML 中通过 Tag="{Binding ProcessId}" 绑定）
                if (button.Tag is int processId)
                {
                    EndProcess(processId);
                }
            }
        }

        private void EndProcess(int processId)
        {
            try
            {
                // 尝试结束进程
                var proc = Process.GetProcessById(processId);
                // GetProcessById throws ArgumentException when no process has that ID, and that
                // case is handled below as an already-ended process.
                if (!proc.HasExited)
                {
                    var result = CustomDialogWindow.ShowDialog(
                        LocalizedStrings.Get("Common_ConfirmToEndTheProcess"),
                        LocalizedStrings.Format("Common_AreYouSureYouWantToEndTheProcessValue", proc.ProcessName));

                    if (result == true)
                    {
                        proc.Kill();
                        // Waits at most one second for the process to exit before the list is
                        // refreshed.
                        proc.WaitForExit(1000);  // 最多等待1秒

                        // 清理该进程的缓存记录，防止字典膨胀
                        _lastProcessCpuTime.Remove(processId);

                        // 刷新进程列表
                        RefreshData();
                    }
                }
            }
            catch (ArgumentException)
            {
                // 进程已经不存在，也要刷新列表
                _lastProcessCpuTime.Remove(processId);
                // The process is already gone, so its baseline is removed and the list is reloaded
                // without it.
                RefreshData();
            }
            catch (Exception ex)
            {
                // Any other failure, such as Kill being refused, is reported in a dialog, and the
                // list is left as it was.
                CustomDialogWindow.ShowDialog(
                    LocalizedStrings.Get("Common_Mistake"),
                    LocalizedStrings.Format("Common_UnableToEndProcessValue", ex.Message));
            }
        }

        private void ProcessItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                // MouseLeave restores the fixed resting colours.
                border.Background = new SolidColorBrush(Color.FromRgb(255, 251, 235));
                border.BorderBrush = new SolidColorBrush(Color.FromRgb(254, 243, 199));
            }
        }

        private void ProcessItem_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Border border)
            {
                border.Background = new SolidColorBrush(Color.FromRgb(249, 250, 251));
                border.BorderBrush = new SolidColorBrush(Color.FromRgb(243, 244, 246));
            }
        }

        private void ApplyFilter()
        {
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(Processes);
            // Empty or whitespace-only text removes the filter and shows every row.
            if (string.IsNullOrWhiteSpace(_searchText))
            {
                view.Filter = null;
            }
            else
            {
                // The name match ignores case. The ID match checks whether the ID's decimal text
                // contains the raw search text, so "12" matches both 1234 and 5120.
                var lower = _searchText.ToLower();
                view.Filter = item =>
                {
                    if (item is CPUProcessInfo process)
                    {
                        return (process.Name?.ToLower().Contains(lower) ?? false) ||
                               process.ProcessId.ToString().Contains(_searchText);
                    }
                    return false;
                };
            }
        }

        /// <summary>
        /// Under 5 gives grey, 5 up to 20 gives blue, 20 up to 50 gives orange, and 50 or more
        /// gives red; for example, 12.5 gives blue.
        /// </summary>
        private static SolidColorBrush GetCpuUsageBrush(double percent)
        {
            return percent switch
            {
                < 5  => new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                < 20 => new SolidColorBrush(Color.FromRgb(59, 130, 246)),
                < 50 => new SolidColorBrush(Color.FromRgb(245, 158, 11)),
                _    => new SolidColorBrush(Color.FromRgb(239, 68, 68))
            };
        }
    }

    /// <summary>
    /// CPU 进程信息类（与新 UI 对应）
    /// </summary>
    public class CPUProcessInfo
    {
        /// <summary>
        /// 排名
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// 进程名称
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// 进程ID
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// CPU占用百分比
        /// </summary>
        public double CPUUsagePercent { get; set; }

        /// <summary>
        /// 内存占用GB
        /// </summary>
        public double MemoryUsageGB { get; set; }

        /// <summary>
        /// 进程图标
        /// </summary>
        public BitmapImage? Icon { get; set; }

        /// <summary>
        /// CPU 使用率颜色
        /// </summary>
        public SolidColorBrush CpuUsageColor { get; set; } =
            new SolidColorBrush(Color.FromRgb(156, 163, 175));  // 默认灰色
    }
}
