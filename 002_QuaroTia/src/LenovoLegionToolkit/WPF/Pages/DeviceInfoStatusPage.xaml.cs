/*
 * Shows live device status on a page: battery, memory and CPU gauges, plus the machine name and
 * serial number once the page loads. Becoming visible starts a background loop that reads battery
 * and power-adapter data every two seconds and hands it to the UI thread, where Set also takes
 * memory and CPU readings. Becoming hidden cancels that loop, waits for it to end, then disposes
 * the lazily created CPU counter. The network helpers keep the previous byte totals and time in
 * fields, so each rate comes from the difference since the prior call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LenovoLegionToolkit.Lib;
using LenovoLegionToolkit.Lib.System;
using LenovoLegionToolkit.Lib.Utils;
using LenovoLegionToolkit.WPF.Resources;

namespace LenovoLegionToolkit.WPF.Pages;

public partial class DeviceInfoStatusPage
{
    /// <summary>
    /// Source for the running poll loop; Refresh replaces it and the hide handler takes it and
    /// cancels it.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Task of the current poll loop, awaited on hide so the counter is disposed only after the
    /// last tick has finished.
    /// </summary>
    private Task? _refreshTask;
    /// <summary>
    /// Created on first use by GetCPUInfo and kept between ticks, since each NextValue reports
    /// usage since the previous call on the same instance.
    /// </summary>
    private System.Diagnostics.PerformanceCounter? _cpuCounter;
    /// <summary>
    /// Byte totals from the previous GetNetworkRates call, the baseline the next call subtracts
    /// from.
    /// </summary>
    private long _lastTotalUploadBytes;
    private long _lastTotalDownloadBytes;
    /// <summary>
    /// MinValue marks that no sample exists yet, so the first call reports zero rates.
    /// </summary>
    private DateTime _lastNetworkTime = DateTime.MinValue;

    public DeviceInfoStatusPage()
    {
        InitializeComponent();

        // Visibility, not load, starts and stops polling, so a hidden page does no periodic work.
        IsVisibleChanged += DeviceInfoStatusPage_IsVisibleChanged;
    }

    private async void DeviceInfoStatusPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            Refresh();
        }
        else
        {
            // Cancel first, then wait for the loop to finish before disposing the counter. That
            // way no pending tick reads the counter, or creates a new one, after the page is
            // hidden.
            // The fields are cleared before the waits, so a loop started by showing the page
            // again meanwhile keeps its source and task, and the next hide stops that one.
            var cts = _cts;
            var refreshTask = _refreshTask;
            _cts = null;
            _refreshTask = null;

            if (cts is not null)
                await cts.CancelAsync();

            if (refreshTask is not null)
                await refreshTask;

            // This runs after the awaits, which resume on the UI thread here, the same thread
            // where Set calls GetCPUInfo.
            _cpuCounter?.Dispose();
            _cpuCounter = null;
        }
    }

    private void Refresh()
    {
        // A loop that is still running sees its old token cancelled and stops; a new source then
        // gives the new loop its own token.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var cancellationToken = _cts!.Token;
        _refreshTask = Task.Run(async () =>
        {
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Battery information refresh started...");

            // The token is checked only between ticks; a cancel during the delay throws, is caught
            // below, and the loop then exits on this check.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var batteryInfo = Battery.GetBatteryInformation();
                    var powerAdapterStatus = await Power.IsPowerAdapterConnectedAsync();
                    var onBatterySince = Battery.GetOnBatterySince();
                    // Invoke blocks the worker until Set finishes, so ticks never overlap; the
                    // memory, CPU and WMI reads inside Set therefore run on the UI thread.
                    Dispatcher.Invoke(() => { Set(batteryInfo, powerAdapterStatus, onBatterySince); });
                    // The delay is inside the try, so after a failed read the loop skips it and
                    // retries at once.
                    await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    /* Ignored */
                }
                catch (Exception ex)
                {
                    // Other failures are only logged and the loop keeps polling.
                    if (Log.Instance.IsTraceEnabled)
                        Log.Instance.Trace($"Battery information refresh failed.", ex);
                }
            }

            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Battery information refresh stopped.");
        }, cancellationToken);
    }

    private void Set(BatteryInformation batteryInfo, PowerAdapterStatus powerAdapterStatus, DateTime? onBatterySince)
    {
        // 电池信息（总是使用系统API）
        _batteryUsageText.Text = $"{batteryInfo.BatteryPercentage}%";
        _batteryStatusText.Text = batteryInfo.IsCharging ? Resource.Charging : Resource.Use_battery;

        // 内存信息
        var memInfo = GetMemoryInfo();
        // Both values are rounded to one decimal before dividing; with 10.0 used of 16.0 total the
        // gauge gets (int)(62.5) = 62.
        _memoryGaugeControl.Value = (int)(memInfo.Used / memInfo.Total * 100);
        _memoryGaugeControl.UsedMemory = memInfo.Used;
        _memoryGaugeControl.TotalMemory = memInfo.Total;

        // CPU信息
        var cpuInfo = GetCPUInfo();
        _cpuGaugeControl.Value = cpuInfo.Usage;
        _cpuGaugeControl.Frequency = cpuInfo.Frequency;
        _cpuGaugeControl.Temperature = cpuInfo.Temperature;
        
        // 网络信息 - 立即显示"111"
        _networkUploadText.Text = "111";
        _networkDownloadText.Text = "111";
    }

    private (double Used, double Total) GetMemoryInfo()
    {
        try
        {
            var computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
            // Bytes are divided by 1024³, so 17,179,869,184 bytes gives 16.0.
            double totalMemory = computerInfo.TotalPhysicalMemory / (1024.0 * 1024 * 1024); // GB
            double availableMemory = computerInfo.AvailablePhysicalMemory / (1024.0 * 1024 * 1024); // GB
            double usedMemory = totalMemory - availableMemory;
            return (Math.Round(usedMemory, 1), Math.Round(totalMemory, 1));
        }
        catch
        {
            return (8.0, 16.0); // 默认值
        }
    }

    private (int Usage, double Frequency, int Temperature) GetCPUInfo()
    {
        try
        {
            // CPU使用率
            if (_cpuCounter == null)
            {
                _cpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total");
                _cpuCounter.NextValue(); // 第一次调用返回0，需要先初始化
            }

            // The counter returns a float percentage, rounded to the nearest whole number.
            int usage = (int)Math.Round(_cpuCounter.NextValue());

            // 确保 usage 在 0-100 范围内
            if (usage < 0) usage = 0;
            if (usage > 100) usage = 100;
            
            // 如果usage为0或100，尝试使用另一种方法获取CPU使用率
            if (usage == 0 || usage == 100)
            {
                using (var searcher = new System.Management.ManagementObjectSearcher(
                    "select * from Win32_PerfFormattedData_PerfOS_Processor where Name='_Total'"))
                {
                    foreach (System.Management.ManagementBaseObject? obj in searcher.Get())
                    {
                        ulong percentIdleTime = Convert.ToUInt64(obj["PercentIdleTime"]);
                        // The cast comes before the subtraction, and the result is clamped below,
                        // so a value above 100 gives 0.
                        int idleUsage = 100 - (int)percentIdleTime;
                        
                        if (idleUsage < 0) idleUsage = 0;
                        if (idleUsage > 100) idleUsage = 100;
                        
                        return (
                            Usage: idleUsage,
                            Frequency: GetCPUFrequency(),
                            Temperature: GetCPUTemperature()
                        );
                    }
                }
            }

            return (
                Usage: usage,
                Frequency: GetCPUFrequency(),
                Temperature: GetCPUTemperature()
            );
        }
        catch
        {
            // Without a reading the gauges show zero rather than made-up values.
            return (Usage: 0, Frequency: 0, Temperature: 0);
        }
    }

    private double GetCPUFrequency()
    {
        try
        {
            using (var searcher = new System.Management.ManagementObjectSearcher(
                "select CurrentClockSpeed from Win32_Processor"))
            {
                foreach (System.Management.ManagementBaseObject? obj in searcher.Get())
                {
                    // Only the first processor row is read; a CurrentClockSpeed of 2400 gives 2.4.
                    return Convert.ToDouble(obj["CurrentClockSpeed"]) / 1000.0; // GHz
                }
            }
        }
        catch
        {
        }
        return 0; // no reading
    }

    private int GetCPUTemperature()
    {
        try
        {
            using (var searcher = new System.Management.ManagementObjectSearcher(
                @"root\WMI", "SELECT * FROM MSAcpi_ThermalZoneTemperature"))
            {
                foreach (System.Management.ManagementBaseObject? obj in searcher.Get())
                {
                    // Only the first thermal zone is read; a raw 3132 gives (3132 - 2732) / 10 =
                    // 40.
                    return (int)((Convert.ToDouble(obj["CurrentTemperature"]) - 2732) / 10.0); // 摄氏度
                }
            }
        }
        catch
        {
        }
        return 0; // no reading
    }

    private (double Upload, double Download, string BestInterfaceName) GetNetworkRates()
    {
        try
        {
            long totalBytesSent = 0;
            long totalBytesReceived = 0;
            string bestInterfaceName = Resource.Unknown_network;
            
            // 首先尝试找到活跃的物理网络接口
            string bestInterfaceId = string.Empty;
            
            // IPv4 counters are summed over every interface that is up and is neither loopback nor
            // tunnel.
            foreach (var networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                    networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                {
                    var stats = networkInterface.GetIPv4Statistics();
                    totalBytesSent += stats.BytesSent;
                    totalBytesReceived += stats.BytesReceived;
                    
                    // The first qualifying interface in enumeration order supplies the name shown,
                    // and its Id is used for the friendly-name lookup.
                    if (bestInterfaceName == Resource.Unknown_network)
                    {
                        bestInterfaceName = networkInterface.Name;
                        bestInterfaceId = networkInterface.Id;
                    }
                }
            }
            
            // 尝试获取更友好的网络名称
            if (!string.IsNullOrEmpty(bestInterfaceId))
            {
                string friendlyName = GetFriendlyNetworkName(bestInterfaceId);
                if (!string.IsNullOrEmpty(friendlyName))
                {
                    bestInterfaceName = friendlyName;
                }
            }
            
            double uploadRate = 0;
            double downloadRate = 0;
            
            // A rate needs a prior sample; for example, 10,485,760 more bytes over 2 seconds gives
            // 10 / 2 = 5.0 MB/s.
            if (_lastNetworkTime != DateTime.MinValue)
            {
                TimeSpan elapsed = DateTime.Now - _lastNetworkTime;
                if (elapsed.TotalSeconds > 0)
                {
                    long bytesSentDiff = totalBytesSent - _lastTotalUploadBytes;
                    long bytesReceivedDiff = totalBytesReceived - _lastTotalDownloadBytes;
                    
                    uploadRate = bytesSentDiff / (1024.0 * 1024) / elapsed.TotalSeconds;
                    downloadRate = bytesReceivedDiff / (1024.0 * 1024) / elapsed.TotalSeconds;
                    
                    // A drop in the summed totals, such as when an interface goes down between
                    // calls, would give a negative rate, so it is shown as zero.
                    if (uploadRate < 0) uploadRate = 0;
                    if (downloadRate < 0) downloadRate = 0;
                }
            }
            
            // The baseline is updated on every successful call, so the next rate covers only the
            // time since this one.
            _lastNetworkTime = DateTime.Now;
            _lastTotalUploadBytes = totalBytesSent;
            _lastTotalDownloadBytes = totalBytesReceived;
            
            return (
                Upload: Math.Round(uploadRate, 1),
                Download: Math.Round(downloadRate, 1),
                BestInterfaceName: bestInterfaceName
            );
        }
        catch (Exception ex)
        {
            if (Log.Instance.IsTraceEnabled)
            {
                Log.Instance.Trace($"Failed to get network rates", ex);
            }
            // On failure the baseline fields keep their previous values, and the next successful
            // call measures from them.
            return (Upload: 0.0, Download: 0.0, BestInterfaceName: "Network");
        }
    }

    private void UpdateNetworkStatus()
    {
        var (uploadRate, downloadRate, bestInterfaceName) = GetNetworkRates();

        // 更新网络名称
        if (_networkNameText != null)
        {
            _networkNameText.Text = bestInterfaceName;
        }

        // Both rates must round to 0.0 for the idle text to show; otherwise both are shown with
        // one decimal.
        if (uploadRate == 0 && downloadRate == 0)
        {
            _networkUploadText.Text = "↑空闲";
            _networkDownloadText.Text = "↓空闲";
        }
        else
        {
            _networkUploadText.Text = $"↑{uploadRate:F1} MB/s";
            _networkDownloadText.Text = $"↓{downloadRate:F1} MB/s";
        }
    }

    /// <summary>
    /// Returns the first non-empty NetConnectionID of a matching adapter. It returns an empty
    /// string when nothing matches or the query fails, and the caller then keeps the interface
    /// Name.
    /// </summary>
    private string GetFriendlyNetworkName(string interfaceId)
    {
        try
        {
            // 使用WMI获取更友好的网络接口名称
            string wmiScope = @"root\CIMV2";
            string wmiQuery = "SELECT * FROM Win32_NetworkAdapter WHERE GUID = '";
            // The last '_'-separated part of the Id (on Windows the whole Id, a GUID) is used as
            // the adapter's GUID value.
            // Backslashes and single quotes are escaped so the value stays inside the quoted WQL
            // literal.
            string[] interfaceIdParts = interfaceId.Split('_');
            // [^1] is the whole Id when it has no underscore, so Split always yields at least one
            // part.
            using (var searcher = new System.Management.ManagementObjectSearcher(
                wmiScope, wmiQuery + interfaceIdParts[^1].Replace("\\", "\\\\").Replace("'", "\\'") + "'"))
            {
                foreach (System.Management.ManagementBaseObject? obj in searcher.Get())
                {
                    string? friendlyName = obj["NetConnectionID"] as string;
                    if (!string.IsNullOrEmpty(friendlyName))
                    {
                        return friendlyName;
                    }
                }
            }
        }
        catch
        {
            // 如果获取失败，返回空字符串
        }
        return string.Empty;
    }

    // 获取网络接口最大带宽（MB/s）
    private double GetInterfaceMaxBandwidth(string interfaceName)
    {
        try
        {
            foreach (var networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.Name == interfaceName &&
                    networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    // Speed is in bits per second: 1,000,000,000 gives 1000 Mbps, then 125.0 MB/s.
                    double bandwidthMbps = networkInterface.Speed / 1000000.0;
                    double bandwidthMBps = bandwidthMbps / 8;
                    return Math.Round(bandwidthMBps, 1);
                }
            }
        }
        catch (Exception ex)
        {
            if (Log.Instance.IsTraceEnabled)
            {
                Log.Instance.Trace($"Failed to get interface max bandwidth", ex);
            }
        }
        return 0;
    }
    
    /// <summary>
    /// Runs on each Loaded event, separate from the visibility-driven polling, so the name and
    /// serial are set once per load rather than every tick.
    /// </summary>
    private async void DeviceInfoStatusPage_OnLoaded(object sender, RoutedEventArgs e)
    {
        await RefreshAsync();
    }

    private async Task RefreshAsync(bool forceRefresh = false)
    {
        // The awaited call resumes on the UI thread, so the text blocks can be set directly.
        var machineInfo = await Compatibility.GetMachineInformationAsync();
        _deviceNameText.Text = machineInfo.Name;
        _warrantyText.Text = $"{Resource.Computer_serial}：{machineInfo.SerialNumber}";
    }
}
