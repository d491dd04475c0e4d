/*
 * Shows physical memory totals and the fifty processes with the largest working sets, and lets the
 * user trim working sets or end a process. RefreshData is the shared path. UpdateMemoryStatus sets
 * TotalMemory, UsedMemory and MemoryUsage first. LoadProcesses then rebuilds Processes and uses
 * TotalMemory for each row's percentage, so that order must hold. The page is its own DataContext,
 * and the four property setters raise PropertyChanged, while optimizing and a confirmed kill both
 * call RefreshData afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuaroTia.WPF.Windows;

namespace QuaroTia.WPF.Pages;

public partial class SystemMemoryPage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// Backing fields for the bound properties below, in gigabytes (one decimal) and whole percent.
    /// </summary>
    private double _usedMemory;
    private double _totalMemory;
    private int _memoryUsage;
    private int _processCount;
    
    /// <summary>
    /// Native call that asks the system to trim a process's working set, given a handle with
    /// sufficient rights.
    /// </summary>
    [DllImport("psapi.dll")]
    private static extern bool EmptyWorkingSet(IntPtr hProcess);
    
    /// <summary>
    /// Passing -1 for both sizes asks the system to trim the given process's working set as far as
    /// it can.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern bool SetProcessWorkingSetSize(IntPtr hProcess, nint dwMinimumWorkingSetSize, nint dwMaximumWorkingSetSize);
    
    public double UsedMemory
    {
        get => _usedMemory;
        set
        {
            // Raising PropertyChanged only on a real change avoids needless binding updates when a
            // refresh yields the same figure.
            if (_usedMemory != value)
            {
                _usedMemory = value;
                OnPropertyChanged(nameof(UsedMemory));
            }
        }
    }
    
    public double TotalMemory
    {
        get => _totalMemory;
        set
        {
            if (_totalMemory != value)
            {
                _totalMemory = value;
                OnPropertyChanged(nameof(TotalMemory));
            }
        }
    }
    
    public int MemoryUsage
    {
        get => _memoryUsage;
        set
        {
            if (_memoryUsage != value)
            {
                _memoryUsage = value;
                OnPropertyChanged(nameof(MemoryUsage));
            }
        }
    }
    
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
    
    /// <summary>
    /// Cleared and refilled on every refresh; holds at most 50 rows, largest working set first.
    /// </summary>
    public ObservableCollection<ProcessInfo> Processes { get; } = [];
    
    public event PropertyChangedEventHandler? PropertyChanged;
    
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    public SystemMemoryPage()
    {
        InitializeComponent();
        // Bindings in the page resolve against these properties and the Processes collection.
        DataContext = this;
        Loaded += SystemMemoryPage_Loaded;
        // OptimizeMemory catches its own exceptions, so the awaited lambda does not throw into the
        // click dispatch.
        _memoryOptimizeButton.Click += async (_, _) => await OptimizeMemory();
    }
    
    private void SystemMemoryPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        ShowLoadingState();
        RefreshData();
        HideLoadingState();
    }
    
    private void ShowLoadingState()
    {
        _processScrollViewer.Visibility = System.Windows.Visibility.Collapsed;
        _loadingPanel.Visibility = System.Windows.Visibility.Visible;
    }
    
    private void HideLoadingState()
    {
        _loadingPanel.Visibility = System.Windows.Visibility.Collapsed;
        _processScrollViewer.Visibility = System.Windows.Visibility.Visible;
    }
    
    private void RefreshData()
    {
        UpdateMemoryStatus();
        LoadProcesses();
    }
    
    private void UpdateMemoryStatus()
    {
        try
        {
            // Totals are converted from bytes to gigabytes. For example, 17179869184 total bytes
            // gives 16.0 GB. With 6.5 GB available, used is 9.5 GB, and MemoryUsage = (int)(9.5 /
            // 16 * 100) = 59, truncated rather than rounded.
            var computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
            
            TotalMemory = Math.Round(computerInfo.TotalPhysicalMemory / 1024.0 / 1024.0 / 1024.0, 1);
            var availableMemory = computerInfo.AvailablePhysicalMemory / 1024.0 / 1024.0 / 1024.0;
            UsedMemory = Math.Round(TotalMemory - availableMemory, 1);
            MemoryUsage = (int)(UsedMemory / TotalMemory * 100);
        }
        catch
        {
            // When the memory query throws, zeros are shown rather than figures not read from the
            // machine.
            TotalMemory = 0;
            UsedMemory = 0;
            MemoryUsage = 0;
        }
    }
    
    private void LoadProcesses()
    {
        // Clearing first means a failure below leaves the list empty rather than showing stale
        // rows.
        Processes.Clear();
        
        try
        {
            var processes = System.Diagnostics.Process.GetProcesses();
            var processInfos = new System.Collections.Generic.List<ProcessInfo>();
            
            foreach (var process in processes)
            {
                try
                {
                    // Processes can exit between enumeration and inspection; any exception from
                    // reading one skips only that process.
                    if (process.HasExited) continue;
                    
                    var memoryBytes = process.WorkingSet64;
                    if (memoryBytes <= 0) continue;
                    
                    var memoryGB = memoryBytes / 1024.0 / 1024.0 / 1024.0;
                    // With TotalMemory at 0 the percentage is forced to 0 instead of dividing. For
                    // example, 536870912 bytes is 0.5 GB, which on 16 GB gives 3.125, shown as
                    // 3.1.
                    var memoryPercent = TotalMemory > 0 ? (memoryGB / TotalMemory) * 100 : 0;
                    
                    var processInfo = new ProcessInfo
                    {
                        ProcessId = process.Id,
                        Name = process.ProcessName,
                        MemoryBytes = memoryBytes,
                        MemoryUsageGB = Math.Round(memoryGB, 2),
                        MemoryUsagePercent = Math.Round(memoryPercent, 1)
                    };

                    // An icon failure must not drop the row, so it is caught separately from the
                    // outer per-process catch.
                    try
                    {
                        processInfo.Icon = GetProcessIcon(process);
                    }
                    catch
                    {
                    }
                    
                    processInfos.Add(processInfo);
                }
                catch
                {
                }
                finally
                {
                    // Every Process object from GetProcesses is disposed here whether it was kept,
                    // skipped or failed.
                    process.Dispose();
                }
            }

            // Sorting uses the exact MemoryBytes, not the rounded gigabytes, so processes that
            // show the same GB value still order correctly.
            var topProcesses = System.Linq.Enumerable.Take(System.Linq.Enumerable.OrderByDescending(processInfos, p => p.MemoryBytes), 50);
            foreach (var processInfo in System.Linq.Enumerable.ToList(topProcesses))
            {
                Processes.Add(processInfo);
            }

            // Counts the rows shown (at most 50), not every running process.
            ProcessCount = Processes.Count;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(
                QuaroTia.WPF.Resources.LocalizedStrings.Format("Common_LoadingProcessFailedValue", ex.Message),
                QuaroTia.WPF.Resources.LocalizedStrings.Get("Common_Mistake"),
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);

            ProcessCount = 0;
        }
    }

    /// <summary>
    /// Builds a frozen WPF image from the executable's associated icon. Any exception, such as
    /// reading MainModule of a process this app cannot open, falls back to the default application
    /// icon.
    /// </summary>
    private BitmapImage GetProcessIcon(System.Diagnostics.Process process)
    {
        try
        {
            using var icon = System.Drawing.Icon.ExtractAssociatedIcon(process.MainModule?.FileName ?? "");
            if (icon != null)
            {
                using var bitmap = icon.ToBitmap();
                var bitmapImage = new BitmapImage();

                using (var stream = new System.IO.MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Position = 0;

                    // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                    // right after. Freeze makes the image read-only and usable from any thread.
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();
                }

                return bitmapImage;
            }
        }
        catch
        {
        }
        
        return GetDefaultAppIcon();
    }
    
    /// <summary>
    /// Same PNG round trip as GetProcessIcon, but using the system's generic application icon.
    /// </summary>
    private BitmapImage GetDefaultAppIcon()
    {
        using var defaultIcon = System.Drawing.SystemIcons.Application.ToBitmap();
        var bitmapImage = new BitmapImage();
        
        using (var stream = new System.IO.MemoryStream())
        {
            defaultIcon.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = stream;
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            bitmapImage.Freeze();
        }
        
        return bitmapImage;
    }

    private void _backButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Navigation only happens when the page sits inside MainWindow and that window has a Frame
        // named _rootFrame; otherwise the click does nothing.
        if (System.Windows.Window.GetWindow(this) is MainWindow mainWindow)
        {
            var rootFrame = mainWindow.FindName("_rootFrame") as Frame;
            rootFrame?.Navigate(new DeviceStatusPage());
        }
    }
    
    private async System.Threading.Tasks.Task OptimizeMemory()
    {
        try
        {
            // The awaits below yield the UI thread, so the loading panel can render while the work
            // runs.
            ShowLoadingState();
            
            var processes = System.Diagnostics.Process.GetProcesses();
            
            foreach (var process in processes)
            {
                try
                {
                    // Processes that cannot be opened or trimmed are skipped silently; each one is
                    // still disposed in the finally block.
                    if (!process.HasExited)
                    {
                        EmptyWorkingSet(process.Handle);
                    }
                }
                catch
                {
                }
                finally
                {
                    process.Dispose();
                }
            }

            using var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            try
            {
                SetProcessWorkingSetSize(currentProcess.Handle, -1, -1);
            }
            catch
            {
            }

            // The second forced collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);
            GC.WaitForPendingFinalizers();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, blocking: true, compacting: true);

            // Data is read twice, 500 ms apart; the second reading is the one left on screen.
            await System.Threading.Tasks.Task.Delay(500);

            RefreshData();
            
            await System.Threading.Tasks.Task.Delay(500);
            RefreshData();
            
            HideLoadingState();
        }
        catch (Exception ex)
        {
            // The loading panel is hidden on failure too, so the list does not stay collapsed.
            HideLoadingState();
            System.Windows.MessageBox.Show(
                QuaroTia.WPF.Resources.LocalizedStrings.Format("SystemMemoryPage_MemoryOptimizationFailedValue", ex.Message),
                QuaroTia.WPF.Resources.LocalizedStrings.Get("Common_Mistake"),
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
    }

    private void _endProcessButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The button's Tag must hold the process id as an int; any other Tag is ignored.
        if (sender is Button button && button.Tag is int processId)
        {
            EndProcess(processId);
        }
    }
    
    private void EndProcess(int processId)
    {
        try
        {
            // GetProcessById throws ArgumentException when no process has that id, handled below
            // by refreshing so the stale row disappears.
            var process = System.Diagnostics.Process.GetProcessById(processId);
            if (!process.HasExited)
            {
                if (System.Windows.MessageBox.Show(
                    QuaroTia.WPF.Resources.LocalizedStrings.Format("Common_AreYouSureYouWantToEndTheProcessValue", process.ProcessName),
                    QuaroTia.WPF.Resources.LocalizedStrings.Get("Common_ConfirmToEndTheProcess"),
                    System.Windows.MessageBoxButton.YesNo,
                    System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
                {
                    process.Kill();
                    // Waits up to one second for the exit before refreshing. A process still
                    // exiting after that may still appear in the list.
                    process.WaitForExit(1000);

                    RefreshData();
                }
            }
        }
        catch (ArgumentException)
        {
            RefreshData();
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(
                QuaroTia.WPF.Resources.LocalizedStrings.Format("Common_UnableToEndProcessValue", ex.Message),
                QuaroTia.WPF.Resources.LocalizedStrings.Get("Common_Mistake"),
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Hover highlight for a process row; MouseLeave restores the resting background.
    /// </summary>
    private void ProcessItem_MouseEnter(object sender, MouseEventArgs e)
    {
        if (sender is Border border)
        {
            border.Background = new SolidColorBrush(Color.FromRgb(0xEF, 0xF6, 0xFF));
        }
    }

    private void ProcessItem_MouseLeave(object sender, MouseEventArgs e)
    {
        if (sender is Border border)
        {
            border.Background = new SolidColorBrush(Color.FromRgb(0xF9, 0xFA, 0xFB));
        }
    }
}

/// <summary>
/// One row of the process list. MemoryBytes drives sorting, and the rounded GB and percent values
/// are for display. Icon stays null if icon creation throws.
/// </summary>
public class ProcessInfo
{
    public int ProcessId { get; set; }
    public string Name { get; set; } = "";
    public long MemoryBytes { get; set; }
    public double MemoryUsageGB { get; set; }
    public double MemoryUsagePercent { get; set; }
    public BitmapImage? Icon { get; set; }
}
