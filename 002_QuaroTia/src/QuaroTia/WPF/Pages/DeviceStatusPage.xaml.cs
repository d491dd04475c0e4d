using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using QuaroTia.Lib;
using QuaroTia.Lib.System;
using QuaroTia.Lib.Utils;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Service;
using QuaroTia.WPF.Windows;
using QuaroTia.WPF.Windows.Utils;
using Microsoft.Win32;
using Directory = System.IO.Directory;
using DateTime = System.DateTime;
using FileInfo = System.IO.FileInfo;
using Process = System.Diagnostics.Process;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Resource = QuaroTia.WPF.Resources.Resource;
using ThreadPriority = System.Threading.ThreadPriority;

namespace QuaroTia.WPF.Pages;

/// <summary>
///     DeviceStatusPage.xaml 的交互逻辑
/// </summary>
public partial class DeviceStatusPage
{
    private CancellationTokenSource? _cts;
    private DateTime _lastNetworkTime = DateTime.MinValue;
    private Task? _refreshTask;
    private PerformanceCounter? _cpuCounter;
    private long _lastTotalUploadBytes;
    private long _lastTotalDownloadBytes;
    private readonly Lib.Services.PopupBlockService _popupBlockService = IoCContainer.Resolve<Lib.Services.PopupBlockService>();

    public DeviceStatusPage()
    {
        InitializeComponent();

        IsVisibleChanged += DeviceStatusPage_IsVisibleChanged;

        // Each card opens the page or drawer of its job; the optimize button handles its own click,
        // so pressing it does not also open the memory page.
        _deviceNameText.MouseLeftButtonUp += (_, _) => OnHardwareInfoRequested?.Invoke(this, EventArgs.Empty);
        _warrantyLink.Inlines.Add(LocalizedStrings.Get("DeviceStatusPage_WarrantyExtension"));
        _warrantyLink.Click += (_, _) => new WarrantyExtensionWindow { Owner = Window.GetWindow(this) }.ShowDialog();
        _memoryOptimizeButton.Content = LocalizedStrings.Get("DeviceStatusPage_OptimizeMemory");
        _memoryOptimizeButton.Click += MemoryOptimizeButton_Click;
        _memoryCard.MouseLeftButtonUp += (_, _) => NavigationService?.Navigate(new SystemMemoryPage());
        _cpuCard.MouseLeftButtonUp += (_, _) => NavigationService?.Navigate(new CPUUsagePage());
        _popupBlockCard.MouseLeftButtonUp += (_, _) => OnPopupBlockRequested?.Invoke(this, EventArgs.Empty);
        _rightClickCard.MouseLeftButtonUp += (_, _) => OnRightClickRequested?.Invoke(this, EventArgs.Empty);
        _startupCard.MouseLeftButtonUp += (_, _) => ShowStartupManagement();
    }

    private async void MemoryOptimizeButton_Click(object sender, RoutedEventArgs e)
    {
        _memoryOptimizeButton.IsEnabled = false;
        await MemoryOptimizationService.OptimizeAsync();
        UpdateMemoryTile();
        _memoryOptimizeButton.IsEnabled = true;
    }

    private async void DeviceStatusPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            Refresh();
        }
        else
        {
            // The fields are cleared before the waits, so a loop started by showing the page
            // again meanwhile keeps its source and task, and the next hide stops that one.
            var cts = _cts;
            var refreshTask = _refreshTask;
            _cts = null;
            _refreshTask = null;

            if (cts != null)
            {
#if NET8_0_OR_GREATER
                await cts.CancelAsync();
#else
                cts.Cancel();
#endif
            }

            if (refreshTask != null) await refreshTask;
            
            _cpuCounter?.Dispose();
            _cpuCounter = null;
        }
    }

    private void Refresh()
    {
        _cts?.Cancel();

        _cts = new CancellationTokenSource();

        var token = _cts.Token;

        _refreshTask = Task.Run(async () =>
        {
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Battery information refresh started...");

            while (!token.IsCancellationRequested)
                try
                {
                    var batteryInfo = Battery.GetBatteryInformation();
                    var powerAdapterStatus = await Power.IsPowerAdapterConnectedAsync();
                    var onBatterySince = Battery.GetOnBatterySince();

                    Dispatcher.Invoke(() => { Set(batteryInfo, powerAdapterStatus, onBatterySince); });

                    await Task.Delay(TimeSpan.FromSeconds(2), token);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    if (Log.Instance.IsTraceEnabled) Log.Instance.Trace($"Battery information refresh failed.", ex);
                }

            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Battery information refresh stopped.");
        }, token);
    }

    private void Set(BatteryInformation batteryInfo, PowerAdapterStatus powerAdapterStatus, DateTime? onBatterySince)
    {
        _batteryUsageText.Text = $"{batteryInfo.BatteryPercentage}%";
        _batteryStatusText.Text = batteryInfo.IsCharging ? Resource.Charging : Resource.Use_battery;

        // 更新内存信息
        UpdateMemoryTile();

        // 更新 CPU 信息
        var cpuInfo = GetCPUInfo();
        _cpuGaugeControl.Value = cpuInfo.Usage;
        _cpuGaugeControl.Frequency = cpuInfo.Frequency;
        _cpuGaugeControl.Temperature = cpuInfo.Temperature;

        // 更新网络信息
        UpdateNetworkStatus();

        _popupBlockText.Text = _popupBlockService.IsRunning ? Resource.PopupBlockDrawer_ServiceRunning : Resource.PopupBlockDrawer_ServiceStopped;
        _popupBlockCountText.Text = string.Format(Resource.PopupBlockManage_TotalBlocked, _popupBlockService.TotalBlockedCount);
    }

    private void UpdateMemoryTile()
    {
        var memInfo = GetMemoryInfo();
        _memoryGaugeControl.Value = (int)(memInfo.UsedMemory / memInfo.TotalMemory * 100);
        _memoryGaugeControl.UsedMemory = memInfo.UsedMemory;
        _memoryGaugeControl.TotalMemory = memInfo.TotalMemory;
    }

    private (double UsedMemory, double TotalMemory) GetMemoryInfo()
    {
        try
        {
            var computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
            // 内存总大小（Bytes） 转换MB 转换GB
            double totalMemory = computerInfo.TotalPhysicalMemory / 1024.0 / 1024.0 / 1024.0; //总内存
            // 可用物理内存(Bytes) 转换MB 转换GB
            double availablePhysicalMemory = computerInfo.AvailablePhysicalMemory / 1024.0 / 1024.0 / 1024.0; //可用内存
            // 已用内存
            double usedMemory = totalMemory - availablePhysicalMemory;
            return (Math.Round(usedMemory, 1), Math.Round(totalMemory, 1));
        }
        catch
        {
            return (0, 0);
        }
    }

    private (int Usage, double Frequency, int Temperature) GetCPUInfo()
    {
        try
        {
            // CPU 使用率
            if (_cpuCounter == null)
            {
                _cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                // 第一次 NextValue() 返回的是0，需要先调用一次
                _cpuCounter.NextValue();
            }
            // 获取 CPU 使用率，保留整数
            int usage = (int)Math.Round(_cpuCounter.NextValue());
            if (usage < 0) usage = 0;
            else if (usage > 100) usage = 100;
            
            // 如果是0或者100（可能取到初始值或计数器有问题）
            if (usage == 0 || usage == 100)
            {
                using (var searcher = new ManagementObjectSearcher("select * from Win32_PerfFormattedData_PerfOS_Processor where Name='_Total'"))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        var idle = Convert.ToUInt64(mo["PercentIdleTime"]);
                        int altUsage = 100 - (int)idle;
                        if (altUsage < 0) altUsage = 0;
                        else if (altUsage > 100) altUsage = 100;
                        
                        return (altUsage, GetCPUFrequency(), GetCPUTemperature());
                    }
                }
            }
            
            return (usage, GetCPUFrequency(), GetCPUTemperature());
        }
        catch
        {
            return (0, 0, 0);
        }
    }
    
    private double GetCPUFrequency()
    {
        try
        {
            using (var searcher = new ManagementObjectSearcher("select CurrentClockSpeed from Win32_Processor"))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    return Convert.ToDouble(mo["CurrentClockSpeed"]) / 1000.0;
                }
            }
        }
        catch
        {
        }
        return 0;
    }

    private int GetCPUTemperature()
    {
        try
        {
            using (var searcher = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSAcpi_ThermalZoneTemperature"))
            {
                foreach (ManagementObject mo in searcher.Get())
                {
                    return (int)((Convert.ToDouble(mo["CurrentTemperature"]) - 2732) / 10.0);
                }
            }
        }
        catch
        {
        }
        return 0;
    }

    private (double UploadSpeed, double DownloadSpeed, string InterfaceName) GetNetworkRates()
    {
        try
        {
            long totalUpload = 0;
            long totalDownload = 0;
            string interfaceName = Resource.Unknown_network;
            string networkId = string.Empty;

            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                    (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                     networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel))
                {
                    var stats = networkInterface.GetIPv4Statistics();
                    totalUpload += stats.BytesSent;
                    totalDownload += stats.BytesReceived;
                    if (interfaceName == Resource.Unknown_network)
                    {
                        interfaceName = networkInterface.Name;
                        networkId = networkInterface.Id;
                    }
                }
            }
            
            if (!string.IsNullOrEmpty(networkId))
            {
                var friendlyName = GetFriendlyNetworkName(networkId);
                if (!string.IsNullOrEmpty(friendlyName))
                {
                    interfaceName = friendlyName;
                }
            }

            double uploadSpeedMBs = 0;
            double downloadSpeedMBs = 0;

            if (_lastNetworkTime != DateTime.MinValue)
            {
                var timeDiff = (DateTime.Now - _lastNetworkTime).TotalSeconds;
                if (timeDiff > 0)
                {
                    var uploadDiff = totalUpload - _lastTotalUploadBytes;
                    var downloadDiff = totalDownload - _lastTotalDownloadBytes;

                    uploadSpeedMBs = uploadDiff / 1024.0 / 1024.0 / timeDiff;
                    downloadSpeedMBs = downloadDiff / 1024.0 / 1024.0 / timeDiff;

                    if (uploadSpeedMBs < 0) uploadSpeedMBs = 0;
                    if (downloadSpeedMBs < 0) downloadSpeedMBs = 0;
                }
            }

            _lastNetworkTime = DateTime.Now;
            _lastTotalUploadBytes = totalUpload;
            _lastTotalDownloadBytes = totalDownload;

            return (Math.Round(uploadSpeedMBs, 1), Math.Round(downloadSpeedMBs, 1), interfaceName);
        }
        catch (Exception ex)
        {
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Failed to get network rates", ex);
            return (0, 0, "Network");
        }
    }

    private void UpdateNetworkStatus()
    {
        var networkRates = GetNetworkRates();
        double uploadSpeedMBs = networkRates.UploadSpeed;
        double downloadSpeedMBs = networkRates.DownloadSpeed;
        string interfaceName = networkRates.InterfaceName;

        if (_networkNameText != null) _networkNameText.Text = interfaceName;

        if (uploadSpeedMBs == 0 && downloadSpeedMBs == 0)
        {
            _networkUploadText.Text = LocalizedStrings.Get("DeviceInfoStatusPage_UploadIdle");
            _networkDownloadText.Text = LocalizedStrings.Get("DeviceInfoStatusPage_DownloadIdle");
        }
        else
        {
            _networkUploadText.Text = $"↑{uploadSpeedMBs:F1} MB/s";
            _networkDownloadText.Text = $"↓{downloadSpeedMBs:F1} MB/s";
        }
    }

    private string GetFriendlyNetworkName(string interfaceId)
    {
        try
        {
            var path = "root\\CIMV2";
            var query =
                "SELECT * FROM Win32_NetworkAdapter WHERE GUID = '";
            var parts = interfaceId.Split('_');
            query += parts[parts.Length - 1].Replace("\\", "\\\\").Replace("'", "\\'") + "'";

            using (var searcher = new ManagementObjectSearcher(path, query))
            {
                foreach (ManagementObject item in searcher.Get())
                {
                    var netConnectionID = item["NetConnectionID"] as string;
                    if (!string.IsNullOrEmpty(netConnectionID)) return netConnectionID;
                }
            }
        }
        catch
        {
        }

        return string.Empty;
    }

    private double GetInterfaceMaxBandwidth(string interfaceName)
    {
        try
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.Name == interfaceName && networkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    return Math.Round(networkInterface.Speed / 1000000.0 / 8, 1);
                }
            }
        }
        catch (Exception ex)
        {
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Failed to get interface max bandwidth", ex);
        }

        return 0;
    }

    private async void DeviceInfoStatusPage_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (Window.GetWindow(this) is MainWindow mainWindow)
        {
            mainWindow.RegisterDeviceStatusPage(this);
            // The count comes from the loader that fills the right-click drawer.
            _rightClickCountText.Text = mainWindow.RefreshRightClickItems();
        }

        _rightClickText.Text = LocalizedStrings.Get("DeviceStatusPage_RightClickMenu");
        _startupText.Text = LocalizedStrings.Get("DeviceStatusPage_StartupPrograms");
        _startupCountText.Text = StartupItem.LoadAll().Count.ToString();

        await RefreshAsync();
    }

    private async Task RefreshAsync(bool forceRefresh = false)
    {
        // 加载设备信息
        var machineInformation = await Compatibility.GetMachineInformationAsync();
        _deviceNameText.Text = machineInformation.Name;
        _warrantyText.Text = Resource.Computer_serial + "：" + machineInformation.SerialNumber;
    }

    public event EventHandler? OnHardwareInfoRequested;
    public event EventHandler<List<StartupItem>>? OnStartupInfoRequested;
    public event EventHandler? OnPopupBlockRequested;
    public event EventHandler? OnRightClickRequested;

    /// <summary>
    ///     Reads the startup programs and asks MainWindow to show them in its drawer.
    /// </summary>
    public void ShowStartupManagement()
    {
        OnStartupInfoRequested?.Invoke(this, StartupItem.LoadAll());
    }

    /// <summary>
    ///     A startup program: a Run value in the registry or a file in a Startup folder. Its on/off
    ///     state is kept where Windows' own startup list keeps it (Explorer\StartupApproved), so the
    ///     entry itself stays untouched.
    /// </summary>
    public class StartupItem
    {
        private const string ApprovedPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";
        private readonly RegistryKey _approvedRoot;
        private readonly string _approvedKey;
        private bool _isEnabled;

        private StartupItem(string name, string command, RegistryKey approvedRoot, string approvedKey)
        {
            Name = name;
            Command = command;
            _approvedRoot = approvedRoot;
            _approvedKey = approvedKey;
            // Windows marks an entry off with an odd first byte (03) and on with an even one (02).
            using var key = approvedRoot.OpenSubKey(ApprovedPath + approvedKey);
            _isEnabled = key?.GetValue(name) is not byte[] { Length: > 0 } data || data[0] % 2 == 0;
        }

        public string Name { get; }
        public string Command { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // The same 12 bytes Windows writes: the state, then the time it was turned off.
                var data = new byte[12];
                data[0] = value ? (byte)2 : (byte)3;
                if (!value)
                    BitConverter.GetBytes(DateTime.Now.ToFileTime()).CopyTo(data, 4);
                try
                {
                    using var key = _approvedRoot.CreateSubKey(ApprovedPath + _approvedKey);
                    key.SetValue(Name, data, RegistryValueKind.Binary);
                    _isEnabled = value;
                }
                catch (Exception ex)
                {
                    // Entries of all users need administrator rights; the state stays as it was.
                    if (Log.Instance.IsTraceEnabled)
                        Log.Instance.Trace($"Failed to switch startup item {Name}.", ex);
                }
            }
        }

        public static List<StartupItem> LoadAll()
        {
            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            var items = new List<StartupItem>();
            AddRunValues(items, Registry.CurrentUser, run, "Run");
            AddRunValues(items, Registry.LocalMachine, run, "Run");
            AddRunValues(items, Registry.LocalMachine, @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run", "Run32");
            AddFolder(items, Environment.SpecialFolder.Startup, Registry.CurrentUser);
            AddFolder(items, Environment.SpecialFolder.CommonStartup, Registry.LocalMachine);
            return items;
        }

        private static void AddRunValues(List<StartupItem> items, RegistryKey root, string path, string approvedKey)
        {
            using var key = root.OpenSubKey(path);
            if (key is null)
                return;

            foreach (var name in key.GetValueNames().Where(n => n.Length > 0))
                items.Add(new StartupItem(name, key.GetValue(name)?.ToString() ?? string.Empty, root, approvedKey));
        }

        private static void AddFolder(List<StartupItem> items, Environment.SpecialFolder folder, RegistryKey approvedRoot)
        {
            var path = Environment.GetFolderPath(folder);
            if (!Directory.Exists(path))
                return;

            foreach (var file in Directory.GetFiles(path).Where(f => !f.EndsWith("desktop.ini", StringComparison.OrdinalIgnoreCase)))
                items.Add(new StartupItem(Path.GetFileName(file), file, approvedRoot, "StartupFolder"));
        }
    }
}
