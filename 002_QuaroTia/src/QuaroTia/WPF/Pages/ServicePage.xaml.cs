/*
 * Lists the machine's hardware devices with their driver details, grouped by category, and counts
 * them by status for the page's bound counters. Loading the page starts two jobs. One reads the
 * computer model through PowerShell; storing it in DeviceModel triggers a driver-service lookup
 * that fills the product and series the download button needs. The other runs the WMI scan on a
 * thread-pool thread and then builds the rows on the UI thread. Each Get... method queries one or
 * more WMI classes and turns each result into a DriverInfo whose DeviceID carries a source prefix;
 * GetAllDrivers merges these and drops repeats. The loading, empty and error views and the driver
 * rows all share one stack panel, and each clears it before drawing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf.Ui.Common;
using Wpf.Ui.Controls;
using QuaroTia.Lib;
using QuaroTia.Lib.Utils;
using QuaroTia.WPF.Configuration;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Service;

namespace QuaroTia.WPF.Pages;

/// <summary>
/// ServicePage.xaml 的交互逻辑
/// </summary>
public partial class ServicePage : Page, INotifyPropertyChanged
{
    /// <summary>
    /// 驱动信息类
    /// </summary>
    public class DriverInfo
    {
        /// <summary>
        /// Category is both the group heading and the sort key in DisplayDrivers, so entries whose
        /// localized category text is equal end up under one heading, whichever source produced
        /// them.
        /// </summary>
        public string Category { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string DriverName { get; set; } = string.Empty;
        public string DriverVersion { get; set; } = string.Empty;
        public string Manufacturer { get; set; } = string.Empty;
        public string Provider { get; set; } = string.Empty;
        /// <summary>
        /// Holds a source prefix such as "Video_" joined to the WMI id. When WMI returns no id the
        /// value is just the prefix, because concatenating a null gives an empty string.
        /// </summary>
        public string DeviceID { get; set; } = string.Empty;
        /// <summary>
        /// Display text rather than a date value: either yyyy-MM-dd from ParseDate or the localized
        /// unknown-date string.
        /// </summary>
        public string DriverDate { get; set; } = string.Empty;
        /// <summary>
        /// Drives both the status column of the row in DisplayDrivers and the three counters set in
        /// UpdateStatistics.
        /// </summary>
        public DriverStatus Status { get; set; } = DriverStatus.Normal;
    }

    /// <summary>
    /// 驱动状态枚举
    /// </summary>
    public enum DriverStatus
    {
        /// <summary>
        /// In this class, Problem is produced only through GetPnPStatus from a nonzero
        /// ConfigManagerErrorCode; every other creation path assigns Normal directly.
        /// </summary>
        Normal, // 正常
        Outdated, // 过时
        Problem // 存在问题
    }

    /// <summary>
    /// Raised by the property setters so XAML bindings on the page refresh the model text and the
    /// four counters.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter calls this with no
    /// argument and the event names the right property.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Resolved once, when the page instance is constructed; used only by GetDriverInfoAsync.
    /// </summary>
    private readonly DriverService _driverService = IoCContainer.Resolve<DriverService>();
    /// <summary>
    /// Set by GetDriverInfoAsync when the service answers with code "0", and read by
    /// DownloadButton_Click to build the driver URL. Until a lookup succeeds, both fields are null.
    /// </summary>
    string deviceProduct;
    string deviceSeries;

    /// <summary>
    /// Starts as the localized "getting" text, so the model area shows something before
    /// GetDeviceModelAsync has finished.
    /// </summary>
    private string _deviceModel = LocalizedStrings.Get("ServicePage_Getting");
    public string DeviceModel
    {
        get => _deviceModel;
        set
        {
            // Assigning the same text again neither repeats the service lookup nor raises
            // PropertyChanged.
            if (_deviceModel != value)
            {
                _deviceModel = value;
                // The lookup task is started but not awaited. The setter returns at once, and the
                // product and series fields are filled in whenever the service replies.
                this.GetDriverInfoAsync();
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Like the three counters below, this setter raises PropertyChanged only when the value
    /// changes. For example, a refresh that again finds 42 devices raises nothing for TotalDevices.
    /// </summary>
    private int _totalDevices;
    public int TotalDevices
    {
        get => _totalDevices;
        set
        {
            if (_totalDevices != value)
            {
                _totalDevices = value;
                OnPropertyChanged();
            }
        }
    }

    private int _normalDevices;
    public int NormalDevices
    {
        get => _normalDevices;
        set
        {
            if (_normalDevices != value)
            {
                _normalDevices = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Fed by UpdateStatistics with the number of entries whose Status is Outdated.
    /// </summary>
    private int _outdatedDevices;
    public int OutdatedDevices
    {
        get => _outdatedDevices;
        set
        {
            if (_outdatedDevices != value)
            {
                _outdatedDevices = value;
                OnPropertyChanged();
            }
        }
    }

    private int _problemDevices;
    public int ProblemDevices
    {
        get => _problemDevices;
        set
        {
            if (_problemDevices != value)
            {
                _problemDevices = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Scanning is deferred to the Loaded event. WPF can raise Loaded again when the page is
    /// re-added to a visual tree, and each time both the model read and the driver scan run again.
    /// </summary>
    public ServicePage()
    {
        InitializeComponent();
        Loaded += ServicePage_Loaded;
    }

    /// <summary>
    /// 页面加载完成时执行
    /// </summary>
    private async void ServicePage_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // 获取设备型号
        GetDeviceModelAsync();
        // 加载驱动信息
        await LoadDriverInfoAsync();
    }

    /// <summary>
    /// Asks the driver service about the current model and keeps the product and series it returns.
    /// These two values, together with the model, are what DownloadButton_Click passes to
    /// BuildDriverUrl.
    /// </summary>
    private async Task GetDriverInfoAsync()
    {
        // _deviceModel is the text the setter just stored. This can be the localized unknown-model
        // string when PowerShell returned nothing.
        var response = await _driverService.getDriveInfo(_deviceModel);
        // On any code other than "0", deviceProduct and deviceSeries keep whatever they held
        // before.
        if (response.code == "0")
        {
            var data = response.data;
            deviceProduct = data.Product;
            deviceSeries = data.Series;            
        }
    }

    /// <summary>
    /// 获取设备型号
    /// </summary>
    private async Task GetDeviceModelAsync()
    {
        // The try covers starting the process and reading its output. Any exception there, for
        // example powershell.exe failing to start, lands in the catch and sets the unknown-model
        // text.
        try
        {
            // Task.Run keeps the process start and the blocking read off the UI thread. The method
            // is called from the Loaded handler on the UI thread, so after the await it resumes
            // there and DeviceModel is set on that thread.
            var model = await Task.Run(() =>
            {
                // 使用PowerShell命令获取信息（避免WMI连接问题）
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-NoProfile -Command \"Get-CimInstance -ClassName Win32_ComputerSystem | Select-Object -ExpandProperty Model\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                // Process.Start can return null. In that case output is null as well, and the
                // model falls back to the unknown text below.
                using var process = System.Diagnostics.Process.Start(psi);
                // Standard output is read to its end before WaitForExit. This way the child
                // process is not left blocked on a full output pipe while this thread waits for it
                // to exit. Trim removes the trailing newline that PowerShell prints after the
                // value.
                var output = process?.StandardOutput.ReadToEnd().Trim();
                process?.WaitForExit();

                return output;
            });

            // PowerShell输出直接是型号，不需要解析
            if (!string.IsNullOrWhiteSpace(model))
            {
                // The one line PowerShell prints is used as the model, which also starts the
                // service lookup through the setter.
                DeviceModel = model;
            }
            else
            {
                // Empty or whitespace-only output still goes through the setter, so a service
                // lookup is also made with the unknown-model text.
                DeviceModel = LocalizedStrings.Get("Common_UnknownDeviceModel");
            }
        }
        catch
        {
            DeviceModel = LocalizedStrings.Get("Common_UnknownDeviceModel");
        }
    }

    /// <summary>
    /// 刷新按钮点击事件
    /// </summary>
    private async void RefreshButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        await LoadDriverInfoAsync();
    }

    /// <summary>
    /// 下载驱动按钮点击事件
    /// </summary>
    private void DownloadButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Product and series come from the last successful service lookup, and the model is the
        // current text.
        string url = EditionConfig.Current.BuildDriverUrl(deviceProduct, deviceSeries, _deviceModel);

        // 使用Process.Start打开链接
        var psi = new System.Diagnostics.ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true
        };
        // UseShellExecute set to true lets the operating system open the URL with its default
        // handler, instead of starting it as an executable path.
        System.Diagnostics.Process.Start(psi);
    }

    /// <summary>
    /// 加载驱动信息
    /// </summary>
    private async Task LoadDriverInfoAsync()
    {
        // Runs on the UI thread before the background work starts, so the spinner replaces any
        // earlier list immediately. The same path serves both the first load and the refresh
        // button.
        ShowLoadingState();

        // Every WMI query runs on a thread-pool thread. UI controls and the bound counters are
        // touched only inside Dispatcher.Invoke.
        await Task.Run(() =>
        {
            try
            {
                // 获取所有驱动信息
                var drivers = GetAllDrivers();

                // Invoke blocks the worker until the UI thread has built the rows, so the task
                // this method returns completes only after the list is drawn.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    DisplayDrivers(drivers);
                    UpdateStatistics(drivers);

                    // 如果没有驱动数据，显示友好提示
                    if (drivers.Count == 0)
                    {
                        // For an empty list, DisplayDrivers adds no children and UpdateStatistics
                        // has already set every counter to 0. The hint then becomes the panel's
                        // only child.
                        ShowEmptyState();
                    }
                });
            }
            catch (Exception ex)
            {
                // GetAllDrivers catches its own exceptions, so this handler mostly sees failures
                // raised while drawing inside Dispatcher.Invoke, which rethrows them here. Their
                // message replaces the list.
                if (Log.Instance.IsTraceEnabled)
                    Log.Instance.Trace($"Failed to load driver info", ex);
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowErrorState(ex.Message);
                });
            }
        });
    }

    /// <summary>
    /// 获取所有驱动信息（优化版 - 只保留核心类别）
    /// </summary>
    private List<DriverInfo> GetAllDrivers()
    {
        // The sources are added in a fixed order, and DistinctBy keeps the first entry for each
        // key, so that order decides which entry survives. For example, "Video_PCI\X" and
        // "VideoDriver_PCI\X" share the key "PCI\X", and the Video_ entry, added earlier, is kept.
        var drivers = new List<DriverInfo>();

        // Each source method below catches its own errors and returns a possibly empty list, so a
        // failing WMI class removes only its own rows.
        try
        {
            // 1. 处理器驱动（CPU）- 必须保留
            drivers.AddRange(GetProcessors());

            // 2. 显卡驱动 - 必须保留
            drivers.AddRange(GetVideoControllers());

            // 3. 音频驱动 - 必须保留
            drivers.AddRange(GetAudioDevices());

            // 4. 网卡驱动（包括蓝牙适配器）- 必须保留
            drivers.AddRange(GetNetworkAdapters());

            // 5. 内存驱动 - 必须保留
            drivers.AddRange(GetMemoryDevices());

            // 6. 硬盘驱动（SSD、HDD等存储设备）- 必须保留
            drivers.AddRange(GetDiskDrives());

            // 7. PnP签名驱动（其他设备）
            drivers.AddRange(GetPnPSignedDrivers());

            // 8. 其他类型设备
            drivers.AddRange(GetOtherDevices());

            // 去重（基于DeviceID）: each source prefixes the WMI id with its own name, so the id after the
            // first '_' is compared, and the same device from several sources is listed once.
            return drivers.DistinctBy(d => d.DeviceID[(d.DeviceID.IndexOf('_') + 1)..]).ToList();
        }
        catch (Exception ex)
        {
            // Reached only if merging or deduplicating throws. In that case the list gathered so
            // far is returned without duplicate removal.
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Failed to query WMI", ex);
        }

        return drivers;
    }


    /// <summary>
    /// 获取处理器信息
    /// </summary>
    private List<DriverInfo> GetProcessors()
    {
        // Produces one entry per Win32_Processor instance. The inner catch skips an instance that
        // fails to map, and the outer catch turns a failed query into an empty list; every source
        // method below follows the same two-level pattern.
        var drivers = new List<DriverInfo>();
        try
        {
            using var searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_Processor");

            // Get() runs the query. Each ManagementBaseObject is read by property name, and a
            // property WMI leaves unset comes back as null, which the ?? fallbacks below replace.
            foreach (ManagementBaseObject obj in searcher.Get())
            {
                try
                {
                    // DriverVersion falls back from Version to ProcessorId and then to the unknown
                    // text, so this column can show a processor id rather than a version.
                    drivers.Add(new DriverInfo
                    {
                        Category = LocalizedStrings.Get("ServicePage_Processor"),
                        DeviceName = obj["Name"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownProcessor"),
                        DriverName = "Intel Processor Driver",
                        DriverVersion = obj["Version"]?.ToString() ?? obj["ProcessorId"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownVersion"),
                        Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                        DeviceID = "Processor_" + obj["DeviceID"]?.ToString(),
                        DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                        Status = DriverStatus.Normal
                    });
                }
                catch { }
            }
        }
        catch { }

        return drivers;
    }

    /// <summary>
    /// 获取显卡驱动信息
    /// </summary>
    private List<DriverInfo> GetVideoControllers()
    {
        // Collects display adapters in two passes: Win32_VideoController first, then signed
        // drivers of class Display or Video that the first pass did not already cover.
        var drivers = new List<DriverInfo>();
        try
        {
            // 使用Win32_VideoController查询
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_VideoController"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        // Name falls back to non-empty localized text, so the whitespace check
                        // below drops only a Name that is an empty or blank string.
                        string deviceName = obj["Name"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownGraphicsCard");

                        if (!string.IsNullOrWhiteSpace(deviceName))
                        {
                            // AdapterCompatibility feeds both the driver-name column and the
                            // manufacturer column.
                            string driverName = obj["AdapterCompatibility"]?.ToString() ?? LocalizedStrings.Get("ServicePage_DisplayAdapterDriver");
                            string driverVersion = obj["DriverVersion"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownVersion");
                            string driverManufacturer = obj["AdapterCompatibility"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer");
                            string deviceId = obj["DeviceID"]?.ToString() ?? string.Empty;
                            // The raw WMI value is handed to ParseDate, which accepts a DateTime,
                            // a DMTF string or null.
                            string driverDate = ParseDate(obj["DriverDate"]);

                            drivers.Add(new DriverInfo
                            {
                                Category = LocalizedStrings.Get("GodModeSettingsWindow_GPU_Title"),
                                DeviceName = deviceName,
                                DriverName = driverName,
                                DriverVersion = driverVersion,
                                Manufacturer = driverManufacturer,
                                DeviceID = "Video_" + deviceId,
                                DriverDate = driverDate,
                                Status = DriverStatus.Normal
                            });
                        }
                    }
                    catch { }
                }
            }
        }
        catch { }

        // 尝试使用PnP签名驱动查询
        try
        {
            // Second pass: signed drivers for the Display and Video classes, giving name, version
            // and date for adapters missing from the first pass.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceClass='Display' OR DeviceClass='Video'"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? deviceName = obj["DeviceName"]?.ToString();
                        string? driverName = obj["DriverName"]?.ToString();

                        if (!string.IsNullOrWhiteSpace(deviceName))
                        {
                            // A candidate counts as already listed when its device name occurs
                            // inside an existing DeviceName, or its driver name inside an existing
                            // DriverName. Contains is ordinal and case-sensitive, so "Display
                            // Adapter X" is skipped if "Display Adapter X (Rev 2)" is listed.
                            bool alreadyExists = drivers.Any(d =>
                                (d.DeviceName.Contains(deviceName) ||
                                 (driverName != null && d.DriverName.Contains(driverName))));

                            if (!alreadyExists)
                            {
                                string driverVersion = obj["DriverVersion"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownVersion");
                                string driverManufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer");
                                string deviceId = obj["DeviceID"]?.ToString() ?? string.Empty;
                                string driverDate = ParseDate(obj["DriverDate"]);

                                drivers.Add(new DriverInfo
                                {
                                    Category = LocalizedStrings.Get("GodModeSettingsWindow_GPU_Title"),
                                    DeviceName = deviceName,
                                    DriverName = driverName ?? LocalizedStrings.Get("ServicePage_DisplayAdapterDriver"),
                                    DriverVersion = driverVersion,
                                    Manufacturer = driverManufacturer,
                                    DeviceID = "VideoDriver_" + deviceId,
                                    DriverDate = driverDate,
                                    Status = DriverStatus.Normal
                                });
                            }
                        }
                    }
                    catch { }
                }
            }
        }
        catch { }

        // Entries from both passes are returned together. Video_ and VideoDriver_ entries for the
        // same WMI id are merged later in GetAllDrivers.
        return drivers;
    }

    /// <summary>
    /// 获取音频设备驱动信息
    /// </summary>
    private List<DriverInfo> GetAudioDevices()
    {
        // Collects audio devices in four passes: Win32_SoundDevice, audio-endpoint entities, MEDIA
        // or Audio entities, and signed drivers. Each later pass skips names that overlap entries
        // already in the list.
        var drivers = new List<DriverInfo>();
        try
        {
            // 使用Win32_SoundDevice查询
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_SoundDevice"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        // Win32_SoundDevice supplies neither a version nor a date here, so both
                        // columns get fixed unknown texts.
                        drivers.Add(new DriverInfo
                        {
                            Category = LocalizedStrings.Get("ServicePage_Audio"),
                            DeviceName = obj["ProductName"]?.ToString() ?? obj["Name"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownAudioDevice"),
                            DriverName = LocalizedStrings.Get("ServicePage_AudioDeviceDriver"),
                            DriverVersion = LocalizedStrings.Get("ServicePage_UnknownVersion"),
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                            DeviceID = "Audio_" + obj["DeviceID"]?.ToString(),
                            DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
        }
        catch { }

        // 同时尝试 Win32_PnPEntity 查询音频端点
        try
        {
            // Adds audio endpoints, such as individual playback or recording devices, that have no
            // matching Win32_SoundDevice entry.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_PnPEntity WHERE PNPClass='AudioEndpoint'"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? deviceName = obj["Name"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownAudioDevice");
                        // Containment is tested in both directions. If "Speakers" is already
                        // listed, a candidate "Speakers (USB)" contains it and is skipped, and the
                        // reverse case is skipped as well.
                        bool alreadyExists = drivers.Any(d =>
                            d.DeviceName.Contains(deviceName) || deviceName.Contains(d.DeviceName));

                        if (!alreadyExists)
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = LocalizedStrings.Get("ServicePage_Audio"),
                                DeviceName = deviceName,
                                DriverName = obj["Description"]?.ToString() ?? LocalizedStrings.Get("ServicePage_AudioEndpointDriver"),
                                DriverVersion = LocalizedStrings.Get("ServicePage_UnknownVersion"),
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                                DeviceID = "AudioEndpoint_" + obj["DeviceID"]?.ToString(),
                                DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                                Status = DriverStatus.Normal
                            });
                        }
                    }
                    catch { }
                }
            }
        }
        catch { }

        // 尝试使用PnP音频设备查询
        try
        {
            // Third pass. This is the only audio pass that derives Status from
            // ConfigManagerErrorCode, so it is the only one that can mark an audio row as a
            // problem.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_PnPEntity WHERE PNPClass='MEDIA' OR PNPClass='Audio'"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? deviceName = obj["Name"]?.ToString();
                        // Blank names are skipped before the duplicate test, which also keeps a
                        // blank name out of the Contains checks.
                        if (string.IsNullOrWhiteSpace(deviceName)) continue;

                        bool alreadyExists = drivers.Any(d => d.DeviceName.Contains(deviceName) || deviceName.Contains(d.DeviceName));
                        if (!alreadyExists)
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = LocalizedStrings.Get("ServicePage_Audio"),
                                DeviceName = deviceName,
                                DriverName = obj["Description"]?.ToString() ?? LocalizedStrings.Get("ServicePage_AudioDeviceDriver"),
                                DriverVersion = LocalizedStrings.Get("ServicePage_UnknownVersion"),
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                                DeviceID = "AudioMedia_" + obj["DeviceID"]?.ToString(),
                                DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                                Status = GetPnPStatus(obj["ConfigManagerErrorCode"]?.ToString())
                            });
                        }
                    }
                    catch { }
                }
            }
        }
        catch { }

        // 尝试使用PnP签名驱动查询
        try
        {
            // Fourth pass over signed drivers. It tests containment in one direction only, adds a
            // driver-name match, and is the only audio pass that reads a real version and date.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceClass='MEDIA' OR DeviceClass='Audio'"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? deviceName = obj["DeviceName"]?.ToString();
                        string? driverName = obj["DriverName"]?.ToString();

                        if (string.IsNullOrWhiteSpace(deviceName)) continue;

                        bool alreadyExists = drivers.Any(d =>
                            (d.DeviceName.Contains(deviceName) ||
                             (driverName != null && d.DriverName.Contains(driverName))));

                        if (!alreadyExists)
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = LocalizedStrings.Get("ServicePage_Audio"),
                                DeviceName = deviceName,
                                DriverName = driverName ?? LocalizedStrings.Get("ServicePage_AudioDriver"),
                                DriverVersion = obj["DriverVersion"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownVersion"),
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                                DeviceID = "AudioSigned_" + obj["DeviceID"]?.ToString(),
                                DriverDate = ParseDate(obj["DriverDate"]),
                                Status = DriverStatus.Normal
                            });
                        }
                    }
                    catch { }
                }
            }
        }
        catch { }

        // Entries from all four passes are returned in pass order, which matters for the
        // first-wins dedupe in GetAllDrivers.
        return drivers;
    }

    /// <summary>
    /// 获取网络适配器驱动信息
    /// </summary>
    private List<DriverInfo> GetNetworkAdapters()
    {
        // Collects network devices from Win32_NetworkAdapter, then from PnP entities in network
        // classes that the first pass did not name.
        var drivers = new List<DriverInfo>();
        try
        {
            // 使用Win32_NetworkAdapter查询
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_NetworkAdapter"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        // The fallback text is non-empty, so only an empty or blank Name string
                        // fails the check below. Description can be an empty string and is used as
                        // is for the driver-name column.
                        string deviceName = obj["Name"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownNetworkAdapter");
                        string deviceDescription = obj["Description"]?.ToString() ?? "";

                        if (!string.IsNullOrWhiteSpace(deviceName))
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = LocalizedStrings.Get("ServicePage_NetworkingAndIO"),
                                DeviceName = deviceName,
                                DriverName = deviceDescription,
                                DriverVersion = LocalizedStrings.Get("ServicePage_UnknownVersion"),
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                                DeviceID = "Network_" + obj["DeviceID"]?.ToString(),
                                DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                                Status = GetPnPStatus(obj["ConfigManagerErrorCode"]?.ToString())
                            });
                        }
                    }
                    catch { }
                }
            }
        }
        catch { }

        // 尝试使用PnP查询
        try
        {
            // In WQL, LIKE '%Network%' matches any PNPClass that contains Network anywhere, in
            // addition to the exact class Net.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_PnPEntity WHERE PNPClass='Net' OR PNPClass LIKE '%Network%'"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? deviceName = obj["Name"]?.ToString();
                        if (string.IsNullOrWhiteSpace(deviceName)) continue;

                        // Same two-way ordinal containment test as the audio passes; for example,
                        // "Ethernet" already listed causes "Ethernet 2" to be skipped.
                        bool alreadyExists = drivers.Any(d => d.DeviceName.Contains(deviceName) || deviceName.Contains(d.DeviceName));
                        if (!alreadyExists)
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = LocalizedStrings.Get("ServicePage_NetworkingAndIO"),
                                DeviceName = deviceName,
                                DriverName = obj["Description"]?.ToString() ?? LocalizedStrings.Get("ServicePage_NetworkAdapterDriver"),
                                DriverVersion = LocalizedStrings.Get("ServicePage_UnknownVersion"),
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                                DeviceID = "NetPnP_" + obj["DeviceID"]?.ToString(),
                                DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                                Status = GetPnPStatus(obj["ConfigManagerErrorCode"]?.ToString())
                            });
                        }
                    }
                    catch { }
                }
            }
        }
        catch { }

        // Adapters from both passes are returned. Their Status comes from GetPnPStatus, so any row
        // here can be marked as a problem.
        return drivers;
    }

    /// <summary>
    /// 获取内存驱动信息
    /// </summary>
    private List<DriverInfo> GetMemoryDevices()
    {
        // Lists one entry per physical memory module. It falls back to a single total-memory entry
        // only when no module could be read.
        var drivers = new List<DriverInfo>();
        try
        {
            // 使用Win32_PhysicalMemory查询
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_PhysicalMemory"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? capacity = obj["Capacity"]?.ToString();
                        string capacityStr = LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
                        // TryParse rejects non-numeric capacities, which keep the unknown text.
                        // The division by 1024*1024*1024 (1073741824, promoted to ulong)
                        // truncates, so 17179869184 bytes gives 16 GB and 8589934591 bytes gives 7
                        // GB.
                        if (!string.IsNullOrEmpty(capacity) && ulong.TryParse(capacity, out ulong capValue))
                        {
                            capacityStr = $"{capValue / (1024 * 1024 * 1024)} GB";
                        }

                        // The generic columns are reused here: DeviceName shows the capacity,
                        // DriverName the part number and DriverVersion the serial number.
                        drivers.Add(new DriverInfo
                        {
                            Category = LocalizedStrings.Get("Common_Memory"),
                            DeviceName = capacityStr,
                            DriverName = obj["PartNumber"]?.ToString() ?? LocalizedStrings.Get("ServicePage_PhysicalMemory"),
                            DriverVersion = obj["SerialNumber"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownVersion"),
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                            DeviceID = "Memory_" + obj["DeviceLocator"]?.ToString(),
                            DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
        }
        catch { }

        // 备用：从 Win32_ComputerSystem 获取总内存
        if (drivers.Count == 0)
        {
            // Runs only when the module query added nothing. It then yields one row per
            // Win32_ComputerSystem instance, all sharing the fixed id Memory_Total; for example,
            // 16777216000 bytes shows as 15 GB.
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "root\\CIMV2",
                    "SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        try
                        {
                            string? totalMemory = obj["TotalPhysicalMemory"]?.ToString();
                            string capacityStr = LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
                            if (!string.IsNullOrEmpty(totalMemory) && ulong.TryParse(totalMemory, out ulong capValue))
                            {
                                capacityStr = $"{capValue / (1024 * 1024 * 1024)} GB";
                            }

                            drivers.Add(new DriverInfo
                            {
                                Category = LocalizedStrings.Get("Common_Memory"),
                                DeviceName = capacityStr,
                                DriverName = LocalizedStrings.Get("System_Memory"),
                                DriverVersion = LocalizedStrings.Get("ServicePage_UnknownVersion"),
                                Manufacturer = LocalizedStrings.Get("PackagesPage_OperatingSystem"),
                                DeviceID = "Memory_Total",
                                DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                                Status = DriverStatus.Normal
                            });
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        return drivers;
    }

    /// <summary>
    /// 获取硬盘驱动信息
    /// </summary>
    private List<DriverInfo> GetDiskDrives()
    {
        // Lists one entry per Win32_DiskDrive. The capacity is placed in the driver-name column
        // and the firmware revision in the version column.
        var drivers = new List<DriverInfo>();
        try
        {
            // 使用Win32_DiskDrive查询
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_DiskDrive"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? deviceModel = obj["Model"]?.ToString();
                        string? deviceSize = obj["Size"]?.ToString();

                        string capacityStr = LocalizedStrings.Get("DiscreteGPUControl_PerformanceState_Unknown");
                        // Size is in bytes and is truncated to whole GiB; for example,
                        // 512110190592 bytes gives 476 GB. A missing or non-numeric size keeps the
                        // unknown text.
                        if (!string.IsNullOrEmpty(deviceSize) && ulong.TryParse(deviceSize, out ulong sizeBytes))
                        {
                            capacityStr = $"{sizeBytes / (1024 * 1024 * 1024)} GB";
                        }

                        drivers.Add(new DriverInfo
                        {
                            Category = LocalizedStrings.Get("ServicePage_Storage"),
                            DeviceName = deviceModel ?? LocalizedStrings.Get("ServicePage_UnknownDisk"),
                            DriverName = capacityStr,
                            DriverVersion = obj["FirmwareRevision"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownVersion"),
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                            DeviceID = "Disk_" + obj["DeviceID"]?.ToString(),
                            DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
        }
        catch { }

        return drivers;
    }

    /// <summary>
    /// 获取PnP签名驱动信息
    /// </summary>
    private List<DriverInfo> GetPnPSignedDrivers()
    {
        // Turns every signed driver that has a device name into an entry. The category is chosen
        // first from the device class and then, if still unset, from words in the device name.
        var drivers = new List<DriverInfo>();
        try
        {
            // 使用Win32_PnPSignedDriver查询
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceName IS NOT NULL"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? deviceName = obj["DeviceName"]?.ToString();
                        string? driverName = obj["DriverName"]?.ToString();
                        string? driverVersion = obj["DriverVersion"]?.ToString();
                        string? driverManufacturer = obj["Manufacturer"]?.ToString();
                        string? deviceId = obj["DeviceID"]?.ToString();
                        string? deviceClass = obj["DeviceClass"]?.ToString();

                        // Rows need both a device name and a driver name. The WQL filter already
                        // removes null device names but does not remove blank ones.
                        if (string.IsNullOrWhiteSpace(deviceName) || string.IsNullOrWhiteSpace(driverName))
                            continue;

                        // 根据设备类别确定设备类型
                        string deviceType = LocalizedStrings.Get("ServicePage_OtherEquipment");
                        // The tests run in order and the first match wins, ignoring case. For
                        // example, "System" maps to the processor category, and "Display" is
                        // caught before any later test.
                        if (!string.IsNullOrEmpty(deviceClass))
                        {
                            if (deviceClass.Contains("Display", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Video", StringComparison.OrdinalIgnoreCase))
                                deviceType = LocalizedStrings.Get("GodModeSettingsWindow_GPU_Title");
                            else if (deviceClass.Contains("Net", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Network", StringComparison.OrdinalIgnoreCase))
                                deviceType = LocalizedStrings.Get("ServicePage_NetworkingAndIO");
                            else if (deviceClass.Contains("Audio", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Sound", StringComparison.OrdinalIgnoreCase))
                                deviceType = LocalizedStrings.Get("ServicePage_Audio");
                            else if (deviceClass.Contains("Disk", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Storage", StringComparison.OrdinalIgnoreCase))
                                deviceType = LocalizedStrings.Get("ServicePage_Storage");
                            else if (deviceClass.Contains("System", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Processor", StringComparison.OrdinalIgnoreCase))
                                deviceType = LocalizedStrings.Get("ServicePage_Processor");
                            else if (deviceClass.Contains("Bluetooth", StringComparison.OrdinalIgnoreCase))
                                deviceType = LocalizedStrings.Get("ServicePage_BluetoothDevice");
                        }

                        // Comparing against the same localized default shows whether the class
                        // left the category unset. The name tests below are case-sensitive, and &&
                        // binds tighter than ||, so "Intel" must appear together with "Ethernet"
                        // for that branch to match.
                        if (deviceType == LocalizedStrings.Get("ServicePage_OtherEquipment"))
                        {
                            // 通过设备名称判断类型
                            if (deviceName.Contains("NVIDIA") || deviceName.Contains("AMD") ||
                                (deviceName.Contains("Intel") && (deviceName.Contains("Graphics") || deviceName.Contains("GPU"))))
                                deviceType = LocalizedStrings.Get("GodModeSettingsWindow_GPU_Title");
                            else if (deviceName.Contains("Realtek") || deviceName.Contains("Intel") && deviceName.Contains("Ethernet") ||
                                    deviceName.Contains("Wireless") || deviceName.Contains("Wi-Fi"))
                                deviceType = LocalizedStrings.Get("ServicePage_NetworkingAndIO");
                            else if (deviceName.Contains("Audio") || deviceName.Contains("Sound") ||
                                    deviceName.Contains("Conexant") || deviceName.Contains("Realtek") && deviceName.Contains("Audio"))
                                deviceType = LocalizedStrings.Get("ServicePage_Audio");
                        }

                        // This source reads no date, so every row gets the unknown-date text. Rows
                        // whose WMI id was already seen under an earlier prefix are dropped by the
                        // dedupe in GetAllDrivers.
                        drivers.Add(new DriverInfo
                        {
                            Category = deviceType,
                            DeviceName = deviceName,
                            DriverName = driverName,
                            DriverVersion = driverVersion ?? LocalizedStrings.Get("ServicePage_UnknownVersion"),
                            Manufacturer = driverManufacturer ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                            DeviceID = "PnPSigned_" + deviceId,
                            DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
        }
        catch { }

        return drivers;
    }

    /// <summary>
    /// 获取其他设备信息
    /// </summary>
    private List<DriverInfo> GetOtherDevices()
    {
        // Lists PnP entities that report no configuration error, after removing generic system
        // entries by name. It adds the Bluetooth, input and USB categories on top of a default
        // category.
        var drivers = new List<DriverInfo>();
        try
        {
            // 使用Win32_PnPEntity查询所有即插即用设备
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                "root\\CIMV2",
                "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode=0"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    try
                    {
                        string? deviceName = obj["Name"]?.ToString();
                        string? deviceClass = obj["PNPClass"]?.ToString();

                        // Bluetooth-class devices are exempt from the "Microsoft" name filter, so
                        // such adapters stay in the list. The filter also drops blank names and
                        // names containing PCI Express, ACPI, USB Root Hub or Composite.
                        bool isBluetoothDevice = !string.IsNullOrEmpty(deviceClass) && deviceClass.Contains("Bluetooth");

                        // 过滤掉系统组件和通用设备，除非是蓝牙设备
                        if (string.IsNullOrWhiteSpace(deviceName) ||
                            (!isBluetoothDevice && deviceName.Contains("Microsoft")) ||
                            deviceName.Contains("PCI Express") || deviceName.Contains("ACPI") ||
                            deviceName.Contains("USB Root Hub") || deviceName.Contains("Composite"))
                            continue;

                        // 确定设备类型
                        string deviceType = LocalizedStrings.Get("ServicePage_OtherEquipment");
                        // Class tests are case-sensitive and the first match wins, so a class
                        // containing both Bluetooth and USB is categorized as Bluetooth.
                        if (!string.IsNullOrEmpty(deviceClass))
                        {
                            if (deviceClass.Contains("Bluetooth"))
                                deviceType = LocalizedStrings.Get("ServicePage_BluetoothDevice");
                            else if (deviceClass.Contains("HID"))
                                deviceType = LocalizedStrings.Get("ServicePage_InputDevice");
                            else if (deviceClass.Contains("USB"))
                                deviceType = LocalizedStrings.Get("ServicePage_USBDevice");
                        }

                        // Because the query keeps only ConfigManagerErrorCode=0, every entry here
                        // is Normal. This source is added last, so its entries are the ones
                        // dropped whenever the same WMI id appeared earlier.
                        drivers.Add(new DriverInfo
                        {
                            Category = deviceType,
                            DeviceName = deviceName ?? LocalizedStrings.Get("ServicePage_UnknownDevice"),
                            DriverName = obj["Description"]?.ToString() ?? LocalizedStrings.Get("ServicePage_DeviceDriver"),
                            DriverVersion = LocalizedStrings.Get("ServicePage_UnknownVersion"),
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? LocalizedStrings.Get("ServicePage_UnknownManufacturer"),
                            DeviceID = "PnP_" + obj["DeviceID"]?.ToString(),
                            DriverDate = LocalizedStrings.Get("ServicePage_UnknownDate"),
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
        }
        catch { }

        return drivers;
    }

    /// <summary>
    /// 解析日期字符串
    /// </summary>
    private string ParseDate(object? dateObj)
    {
        // Returns yyyy-MM-dd for a usable value and the localized unknown-date text otherwise,
        // including for null or any other type.
        try
        {
            // WMI返回的DateTime对象
            if (dateObj is DateTime dateTime)
            {
                // Covers a WMI value that arrives already converted to DateTime.
                return dateTime.ToString("yyyy-MM-dd");
            }

            // WMI返回的字符串格式 (DMTF, e.g. 20230615000000.000000-000: the date is its first eight digits)
            if (dateObj is string dateStr && DateTime.TryParseExact(dateStr[..8], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
            {
                // A string shorter than eight characters makes the range slice throw, and the
                // catch below turns that into the unknown text. Eight digits that do not form a
                // valid date make TryParseExact fail, with the same result.
                return parsedDate.ToString("yyyy-MM-dd");
            }
        }
        catch { }

        // Shared fallback for null, for unsupported types and for failed parsing.
        return LocalizedStrings.Get("ServicePage_UnknownDate");
    }

    /// <summary>
    /// 获取PnP设备状态
    /// </summary>
    private DriverStatus GetPnPStatus(string? errorCode)
    {
        // Maps a ConfigManagerErrorCode string to a status. Null or empty gives Normal, "0" gives
        // Normal, "22" gives Problem, and non-numeric text such as "abc" also gives Normal.
        if (string.IsNullOrEmpty(errorCode))
            return DriverStatus.Normal;

        if (int.TryParse(errorCode, out int code))
        {
            if (code != 0)
                return DriverStatus.Problem;
        }

        return DriverStatus.Normal;
    }

    /// <summary>
    /// 更新统计信息
    /// </summary>
    private void UpdateStatistics(List<DriverInfo> drivers)
    {
        // Recounted from the final list on each load. Each entry has exactly one of the three
        // statuses, so the three counts add up to the total.
        TotalDevices = drivers.Count;
        NormalDevices = drivers.Count(d => d.Status == DriverStatus.Normal);
        OutdatedDevices = drivers.Count(d => d.Status == DriverStatus.Outdated);
        ProblemDevices = drivers.Count(d => d.Status == DriverStatus.Problem);
    }

    /// <summary>
    /// 显示驱动信息
    /// </summary>
    private void DisplayDrivers(List<DriverInfo> drivers)
    {
        // Removes whatever was drawn before (the spinner or an earlier list) so that the rows
        // replace it rather than being appended after it.
        _driversStackPanel.Children.Clear();

        // 按类别分组
        foreach (var group in drivers.GroupBy(d => d.Category).OrderBy(g => g.Key))
        {
            // 类别标题
            var categoryTitle = new TextBlock
            {
                Text = group.Key,
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(17, 24, 39)),
                Margin = new System.Windows.Thickness(0, 16, 0, 8)
            };
            // Groups are ordered by their localized category text, while rows inside a group keep
            // the order of the deduplicated list.
            _driversStackPanel.Children.Add(categoryTitle);

            // 设备列表
            foreach (var driver in group)
            {
                // Each row is a five-column Grid: name, driver, version, date and status, indented
                // 8 px under its heading.
                var row = new System.Windows.Controls.Grid
                {
                    Margin = new System.Windows.Thickness(8, 0, 0, 8)
                };

                // 定义列
                row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                // The four fixed columns take 200+180+150+120 = 650 px; the star column for the
                // device name gets whatever width is left.
                row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(200) });
                row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(180) });
                row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(150) });
                row.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(120) });

                // 配置鼠标悬停效果
                row.MouseEnter += (_, _) => row.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(20, 59, 130, 246));
                // Each handler captures its own row variable, so hovering highlights only the row
                // under the mouse with a faint tint at alpha 20.
                row.MouseLeave += (_, _) => row.Background = System.Windows.Media.Brushes.Transparent;

                // 设备名称
                var nameText = new TextBlock
                {
                    Text = driver.DeviceName,
                    FontSize = 13,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(31, 41, 55)),
                    ToolTip = driver.DeviceName,
                    TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                };
                // The name and driver columns trim overlong text with an ellipsis and show the
                // full text in a tooltip.
                System.Windows.Controls.Grid.SetColumn(nameText, 0);
                row.Children.Add(nameText);

                // 驱动名称
                var driverText = new TextBlock
                {
                    Text = driver.DriverName,
                    FontSize = 13,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(107, 114, 128)),
                    ToolTip = driver.DriverName,
                    TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
                };
                System.Windows.Controls.Grid.SetColumn(driverText, 1);
                row.Children.Add(driverText);

                // 驱动版本
                var versionText = new TextBlock
                {
                    Text = driver.DriverVersion,
                    FontSize = 13,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(107, 114, 128)),
                    ToolTip = driver.DriverVersion
                };
                System.Windows.Controls.Grid.SetColumn(versionText, 2);
                row.Children.Add(versionText);

                // 驱动日期
                var dateText = new TextBlock
                {
                    Text = driver.DriverDate,
                    FontSize = 13,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(107, 114, 128))
                };
                System.Windows.Controls.Grid.SetColumn(dateText, 3);
                row.Children.Add(dateText);

                // 状态
                var statusPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                var statusIcon = new Wpf.Ui.Controls.SymbolIcon { Width = 16, Height = 16, Margin = new System.Windows.Thickness(0, 0, 6, 0) };
                var statusText = new TextBlock { FontSize = 12, FontWeight = System.Windows.FontWeights.Medium };

                // The switch covers all three enum values; each one sets a matching icon, color
                // and localized label.
                switch (driver.Status)
                {
                    case DriverStatus.Normal:
                        statusIcon.Symbol = SymbolRegular.CheckmarkCircle24;
                        statusIcon.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(5, 150, 105));
                        statusText.Text = LocalizedStrings.Get("Common_Normal");
                        statusText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(5, 150, 105));
                        break;
                    case DriverStatus.Outdated:
                        statusIcon.Symbol = SymbolRegular.ErrorCircle24;
                        statusIcon.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(217, 119, 6));
                        statusText.Text = LocalizedStrings.Get("ServicePage_NeedToUpdate");
                        statusText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(217, 119, 6));
                        break;
                    case DriverStatus.Problem:
                        statusIcon.Symbol = SymbolRegular.DismissCircle24;
                        statusIcon.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38));
                        statusText.Text = LocalizedStrings.Get("ServicePage_ThereIsAProblem");
                        statusText.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38));
                        break;
                }

                statusPanel.Children.Add(statusIcon);
                statusPanel.Children.Add(statusText);
                System.Windows.Controls.Grid.SetColumn(statusPanel, 4);
                row.Children.Add(statusPanel);

                // Rows are added directly to the panel after their category heading, so the
                // panel's children alternate between headings and their rows.
                _driversStackPanel.Children.Add(row);
            }
        }
    }

    /// <summary>
    /// 显示加载状态
    /// </summary>
    private void ShowLoadingState()
    {
        // Like the empty and error views, this clears the panel first, so only one state is
        // visible at a time.
        _driversStackPanel.Children.Clear();

        var loadingPanel = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new System.Windows.Thickness(0, 20, 0, 0)
        };

        // An indeterminate ring, because the scan reports no progress until it finishes.
        var progressRing = new Wpf.Ui.Controls.ProgressRing
        {
            Width = 26,
            Height = 26,
            IsIndeterminate = true,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(59, 130, 246)),
            Margin = new System.Windows.Thickness(0, 0, 8, 0)
        };
        var loadingText = new TextBlock
        {
            Text = LocalizedStrings.Get("ServicePage_ScanningDeviceDrivers"),
            FontSize = 14,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(107, 114, 128)),
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };

        loadingPanel.Children.Add(progressRing);
        loadingPanel.Children.Add(loadingText);

        _driversStackPanel.Children.Add(loadingPanel);
    }

    /// <summary>
    /// 显示空状态
    /// </summary>
    private void ShowEmptyState()
    {
        // Shown after DisplayDrivers when the merged list is empty, telling the user to try
        // refreshing.
        _driversStackPanel.Children.Clear();

        var emptyText = new TextBlock
        {
            Text = LocalizedStrings.Get("ServicePage_NoDriverInformationDetectedPleaseTryRefreshing"),
            FontSize = 14,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(156, 163, 175)),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new System.Windows.Thickness(0, 20, 0, 0)
        };

        _driversStackPanel.Children.Add(emptyText);
    }

    /// <summary>
    /// 显示错误状态
    /// </summary>
    private void ShowErrorState(string errorMessage)
    {
        // The exception message is inserted into a localized template, and the result replaces
        // anything drawn before.
        _driversStackPanel.Children.Clear();

        var errorText = new TextBlock
        {
            Text = LocalizedStrings.Format("ServicePage_FailedToLoadDriverInformationValue", errorMessage),
            FontSize = 14,
            Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(220, 38, 38)),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            Margin = new System.Windows.Thickness(0, 20, 0, 0)
        };

        _driversStackPanel.Children.Add(errorText);
    }
}
