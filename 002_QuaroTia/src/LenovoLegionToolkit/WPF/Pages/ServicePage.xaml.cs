/*
 * Inventories the machine's hardware and drivers through WMI, shows them grouped by category with
 * summary counts, and looks up the device model so a download link can be built. On load, the
 * model is read with a PowerShell query in the background while the driver scan runs. Setting
 * DeviceModel then asks DriverService for a product and series, which the download button later
 * puts into a query string. The scan runs every collector on a worker thread, merges and
 * deduplicates their lists, and hands the result back to the UI thread, where rows are built in
 * code into _driversStackPanel. Because each display step clears the panel first, it holds either
 * the list or a single loading, empty or error message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LenovoLegionToolkit.Lib.Utils;
using LenovoLegionToolkit.WPF.Service;
using System.Diagnostics;

namespace LenovoLegionToolkit.WPF.Pages
{
    public partial class ServicePage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved from the container once, when the page is constructed. GetDriverInfoAsync calls
        /// it, and the public DriverService property returns this same instance.
        /// </summary>
        private readonly DriverService _driverService = LenovoLegionToolkit.Lib.IoCContainer.Resolve<DriverService>();
        /// <summary>
        /// Placeholder text shown until GetDeviceModelAsync assigns either the detected model or
        /// the unknown-model text. GetDriverInfoAsync reads this field directly and
        /// DownloadButton_Click encodes it.
        /// </summary>
        private string _deviceModel = "正在获取...";
        public DriverService DriverService => _driverService;
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter raises the event
        /// for itself without passing a string literal that could drift from the property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string DeviceModel
        {
            get => _deviceModel;
            set
            {
                // Only a changed value is stored and announced, so assigning the same model twice
                // triggers neither the lookup nor the notification.
                if (_deviceModel != value)
                {
                    _deviceModel = value;
                    // Started without awaiting, so the notification below goes out at once and the
                    // product and series fields fill in whenever the service answers. It runs
                    // after _deviceModel already holds the new value, which is the value it sends.
                    GetDriverInfoAsync();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Filled only by a successful driver-info lookup and read only by DownloadButton_Click.
        /// They stay null until then, and the button turns null into an empty query value.
        /// </summary>
        private string? deviceProduct;
        private string? deviceSeries;

        /// <summary>
        /// Backing fields for the four summary counts. UpdateStatistics sets all four after each
        /// scan, and each setter raises PropertyChanged only when its value changes.
        /// </summary>
        private int _totalDevices;
        private int _normalDevices;
        private int _outdatedDevices;
        private int _problemDevices;

        public int TotalDevices
        {
            get => _totalDevices;
            set { if (_totalDevices != value) { _totalDevices = value; OnPropertyChanged(); } }
        }

        public int NormalDevices
        {
            get => _normalDevices;
            set { if (_normalDevices != value) { _normalDevices = value; OnPropertyChanged(); } }
        }

        public int OutdatedDevices
        {
            get => _outdatedDevices;
            set { if (_outdatedDevices != value) { _outdatedDevices = value; OnPropertyChanged(); } }
        }

        public int ProblemDevices
        {
            get => _problemDevices;
            set { if (_problemDevices != value) { _problemDevices = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Every DriverInfo carries exactly one of these. UpdateStatistics counts each member
        /// separately, so the three per-status counts always add up to the total.
        /// </summary>
        public enum DriverStatus
        {
            Normal,
            Outdated,
            Problem
        }

        /// <summary>
        /// One row of the list. Every entry built on this page gets a DeviceID made of a source
        /// prefix ending in '_' plus the WMI id, and GetAllDrivers strips that prefix to compare
        /// entries. Category is both the heading text and the grouping key in DisplayDrivers.
        /// </summary>
        public class DriverInfo
        {
            public DriverStatus Status { get; set; }
            public string Category { get; set; } = string.Empty;
            public string DeviceName { get; set; } = string.Empty;
            public string DriverName { get; set; } = string.Empty;
            public string DriverVersion { get; set; } = string.Empty;
            public string Manufacturer { get; set; } = string.Empty;
            public string DeviceID { get; set; } = string.Empty;
            public string DriverDate { get; set; } = string.Empty;
        }

        public ServicePage()
        {
            // Loading is tied to the Loaded event rather than to the constructor. WPF can raise
            // Loaded again when the page re-enters the visual tree, and each time the model lookup
            // and the scan both run again.
            InitializeComponent();
            Loaded += ServicePage_Loaded;
        }

        private async void ServicePage_Loaded(object sender, RoutedEventArgs e)
        {
            // The model lookup is discarded rather than awaited, so it runs alongside the driver
            // scan instead of delaying it. Both methods were started on the UI thread, so their
            // continuations after each await come back there, which is where DeviceModel and the
            // panel are changed.
            _ = GetDeviceModelAsync();
            await LoadDriverInfoAsync();
        }

        /// <summary>
        /// 获取驱动信息
        /// </summary>
        private async Task GetDriverInfoAsync()
        {
            // Sends whatever _deviceModel holds at this moment, including the unknown-model text
            // when detection failed.
            var result = await _driverService.getDriveInfo(_deviceModel);
            // Only a result whose code is the string "0" is used. Any other code leaves product
            // and series as they were, which is null on the first call.
            if (result.code == "0")
            {
                var data = result.data;
                deviceProduct = data.Product;
                deviceSeries = data.Series;
            }
        }

        /// <summary>
        /// 获取设备型号
        /// </summary>
        private async Task GetDeviceModelAsync()
        {
            // Any failure while starting PowerShell or reading its output, for example when the
            // executable cannot be started, ends in the catch below with the unknown-model text.
            try
            {
                // 使用 PowerShell 获取计算机型号
                string model = await Task.Run(() =>
                {
                    // Runs on a thread-pool thread because starting the process and reading its
                    // output block until PowerShell exits. Doing that on the UI thread would
                    // freeze the page.
                    using var process = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = "powershell.exe",
                            Arguments = "-NoProfile -Command \"Get-CimInstance -ClassName Win32_ComputerSystem | Select-Object -ExpandProperty Model\"",
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            CreateNoWindow = true
                        }
                    };
                    process.Start();
                    // Standard output is read to the end before WaitForExit, because waiting first
                    // can stall if the child fills the output pipe. Trim drops the trailing
                    // newline and spaces, so a blank answer becomes an empty string that the check
                    // below rejects.
                    string result = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();
                    return result;
                });

                // 如果获取到型号,使用获取到的型号
                if (!string.IsNullOrWhiteSpace(model))
                {
                    // Assigned through the property so that both the change notification and the
                    // service lookup run. This continuation is back on the UI thread, so listeners
                    // are notified there.
                    DeviceModel = model;
                    return;
                }

                // 如果获取失败,显示未知设备型号
                DeviceModel = "未知设备型号";
            }
            catch
            {
                // Assigned through the setter as well, so the unknown-model text is also sent to
                // the driver-info service, and the error itself is discarded without logging.
                DeviceModel = "未知设备型号";
            }
        }

        /// <summary>
        /// Re-runs the whole scan: the panel switches to the loading state first. The model and the
        /// product and series values are not looked up again.
        /// </summary>
        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadDriverInfoAsync();
        }

        /// <summary>
        /// Builds a query string from product, series and model, then opens it through the shell so
        /// the system's default handler for web links receives it. The page itself does not wait
        /// for or check the result.
        /// </summary>
        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Each value is percent-encoded, so a model such as "A B&C" becomes "A%20B%26C" and
            // spaces or ampersands cannot break the query. A null product or series, before or
            // without a successful lookup, is sent as an empty value.
            var products = Uri.EscapeDataString(deviceProduct ?? string.Empty);
            var series = Uri.EscapeDataString(deviceSeries ?? string.Empty);
            var model = Uri.EscapeDataString(_deviceModel ?? string.Empty);
            string url = $"https://www.vendor.example/driver?product={products}&series={series}&model={model}";
            // UseShellExecute is needed to open a URL given as FileName; without it, Process.Start
            // would try to run the text as an executable file.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Shows the loading indicator on the calling UI thread, runs all WMI queries on a worker
        /// thread, then returns to the UI thread through the dispatcher to build rows and counts.
        /// The loading state is drawn before the await, so it is visible for the whole scan.
        /// </summary>
        private async Task LoadDriverInfoAsync()
        {
            ShowLoadingState();

            await Task.Run(() =>
            {
                try
                {
                    var drivers = GetAllDrivers();
                    
                    // Dispatcher.Invoke is synchronous, so the worker waits for the UI update to
                    // finish. An exception thrown while building rows comes back on this thread
                    // and is handled by the catch below.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DisplayDrivers(drivers);
                        UpdateStatistics(drivers);
                        
                        // Runs after DisplayDrivers and UpdateStatistics. An empty result
                        // therefore first draws nothing and sets every count to zero, and then
                        // replaces the empty panel with the empty-state message.
                        if (drivers.Count == 0)
                        {
                            ShowEmptyState();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // GetAllDrivers catches its own failures, so the exceptions that reach this
                    // point come from the dispatcher call, such as an error while building rows.
                    // The message replaces whatever the panel shows, and it is logged only when
                    // tracing is enabled.
                    if (Log.Instance.IsTraceEnabled)
                        Log.Instance.Trace($"Failed to load driver info", ex);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowErrorState(ex.Message);
                    });
                }
            });
        }

        /// <summary>
        /// Runs every collector in a fixed order and concatenates their lists before deduplicating
        /// them. Each collector catches its own query failures and returns whatever it already has,
        /// so one failing WMI class costs only the rows from that class.
        /// </summary>
        private List<DriverInfo> GetAllDrivers()
        {
            var drivers = new List<DriverInfo>();

            try
            {
                // 首先获取基础硬件设备
                var processors = GetProcessors();
                var videoControllers = GetVideoControllers();
                var audioDevices = GetAudioDevices();
                var networkAdapters = GetNetworkAdapters();
                var memoryDevices = GetMemoryDevices();
                var diskDrives = GetDiskDrives();
                
                // 然后获取已安装的驱动程序
                var pnpDrivers = GetPnPSignedDrivers();
                var otherDevices = GetOtherDevices();

                // 合并所有驱动,去重
                drivers.AddRange(processors);
                drivers.AddRange(videoControllers);
                drivers.AddRange(audioDevices);
                drivers.AddRange(networkAdapters);
                drivers.AddRange(memoryDevices);
                drivers.AddRange(diskDrives);
                // Signed-driver and other PnP rows are appended after the device-specific
                // collectors. DistinctBy keeps the first entry for each key, so for matching ids
                // the earlier source's category and fields win. For example, a display row from
                // the video collector's second pass and the same device from GetPnPSignedDrivers
                // share an id after the prefix, so only the video collector's copy stays.
                drivers.AddRange(pnpDrivers);
                // The key is everything after the first '_', so "Disk_X" is compared as "X" and
                // "Memory_Total" as "Total". Every prefix used here contains '_', so IndexOf
                // always finds one.
                drivers.AddRange(otherDevices);

                // 按设备ID去重: each source prefixes the WMI id with its own name, so the id after the
                // first '_' is compared, and the same device from several sources is listed once.
                return drivers.DistinctBy(d => d.DeviceID[(d.DeviceID.IndexOf('_') + 1)..]).ToList();
            }
            catch (Exception ex)
            {
                // If anything in the try throws, the merged list is returned as far as it had been
                // filled, and it is not deduplicated on that path.
                if (Log.Instance.IsTraceEnabled)
                    Log.Instance.Trace($"Failed to query WMI", ex);
            }

            return drivers;
        }

        // 获取处理器信息
        private List<DriverInfo> GetProcessors()
        {
            // One entry per Win32_Processor object, each with Normal status and the unknown-date
            // text. The version column falls back from Version to ProcessorId, and then to the
            // unknown-version text.
            var drivers = new List<DriverInfo>();

            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_Processor");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    // The inner try skips only the object whose properties failed to read. The
                    // outer try turns a failed query into an empty list. The other collectors use
                    // this same two-level pattern.
                    try
                    {
                        // 处理器本身通常不需要驱动,但显示基本信息
                        drivers.Add(new DriverInfo
                        {
                            Category = "处理器",
                            DeviceName = obj["Name"]?.ToString() ?? "未知处理器",
                            DriverName = "Intel Processor Driver",
                            DriverVersion = obj["Version"]?.ToString() ?? obj["ProcessorId"]?.ToString() ?? "未知版本",
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                            DeviceID = "Processor_" + obj["DeviceID"]?.ToString(),
                            DriverDate = "未知日期",
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
            catch { }

            return drivers;
        }

        // 获取显卡信息
        private List<DriverInfo> GetVideoControllers()
        {
            // Collects display adapters in two passes into one list: controller objects first,
            // then signed display or video drivers that the first pass did not already cover by
            // name.
            var drivers = new List<DriverInfo>();

            // 方式1: 直接查询显卡设备
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_VideoController");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var name = obj["Name"]?.ToString() ?? "未知显卡";
                        // The null fallback is not blank, so this skips only a name that WMI
                        // returned as empty or whitespace.
                        if (string.IsNullOrWhiteSpace(name)) continue;

                        // In this pass, AdapterCompatibility fills both the driver-name and
                        // manufacturer columns, and the second pass's driver-name test compares
                        // against that value.
                        drivers.Add(new DriverInfo
                        {
                            Category = "显卡",
                            DeviceName = name,
                            DriverName = obj["AdapterCompatibility"]?.ToString() ?? "显示适配器驱动",
                            DriverVersion = obj["DriverVersion"]?.ToString() ?? "未知版本",
                            Manufacturer = obj["AdapterCompatibility"]?.ToString() ?? "未知厂商",
                            DeviceID = "Video_" + obj["DeviceID"]?.ToString(),
                            DriverDate = ParseDate(obj["DriverDate"]),
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
            catch { }

            // 方式2: 从已安装驱动中查找显卡
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceClass='Display' OR DeviceClass='Video'");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var name = obj["DeviceName"]?.ToString();
                        var driverName = obj["DriverName"]?.ToString();
                        
                        if (string.IsNullOrWhiteSpace(name)) continue;

                        // 检查是否已存在,避免重复
                        if (!drivers.Any(d => d.DeviceName.Contains(name) || 
                                            (driverName != null && d.DriverName.Contains(driverName))))
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = "显卡",
                                DeviceName = name,
                                DriverName = driverName ?? "显示适配器驱动",
                                DriverVersion = obj["DriverVersion"]?.ToString() ?? "未知版本",
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                                DeviceID = "VideoDriver_" + obj["DeviceID"]?.ToString(),
                                DriverDate = ParseDate(obj["DriverDate"]),
                                Status = DriverStatus.Normal
                            });
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return drivers;
        }

        // 获取音频设备信息
        private List<DriverInfo> GetAudioDevices()
        {
            // Gathers audio devices from four WMI queries into one list. Each later pass adds an
            // object only when its name matches nothing already present, so the first query to
            // report a device decides which fields that device shows.
            var drivers = new List<DriverInfo>();

            // 方式1: 直接查询声卡设备
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_SoundDevice");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        // Win32_SoundDevice provides no version or date in this pass. The name
                        // prefers ProductName over Name, and rows from this pass are not compared
                        // against each other.
                        drivers.Add(new DriverInfo
                        {
                            Category = "音频",
                            DeviceName = obj["ProductName"]?.ToString() ?? obj["Name"]?.ToString() ?? "未知音频设备",
                            DriverName = "音频设备驱动",
                            DriverVersion = "未知版本",
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                            DeviceID = "Audio_" + obj["DeviceID"]?.ToString(),
                            DriverDate = "未知日期",
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
            catch { }

            // 方式2: 查询即插即用音频设备
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_PnPEntity WHERE PNPClass='AudioEndpoint'");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        // A missing name falls back to the unknown-audio text, and that fallback
                        // text then takes part in the name comparison like any real name.
                        var name = obj["Name"]?.ToString() ?? "未知音频设备";
                        // Unlike the video check, names are compared both ways, ordinally and
                        // case-sensitively. A row is skipped when either name contains the other:
                        // an existing "Speakers (X Audio)" and a new "X Audio" match because the
                        // existing name contains the new one.
                        if (!drivers.Any(d => d.DeviceName.Contains(name) || name.Contains(d.DeviceName)))
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = "音频",
                                DeviceName = name,
                                DriverName = obj["Description"]?.ToString() ?? "音频端点驱动",
                                DriverVersion = "未知版本",
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                                DeviceID = "AudioEndpoint_" + obj["DeviceID"]?.ToString(),
                                DriverDate = "未知日期",
                                Status = DriverStatus.Normal
                            });
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // 方式3: 查询媒体控制器
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_PnPEntity WHERE PNPClass='MEDIA' OR PNPClass='Audio'");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var name = obj["Name"]?.ToString();
                        if (string.IsNullOrWhiteSpace(name)) continue;

                        if (!drivers.Any(d => d.DeviceName.Contains(name) || name.Contains(d.DeviceName)))
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = "音频",
                                DeviceName = name,
                                DriverName = obj["Description"]?.ToString() ?? "音频设备驱动",
                                DriverVersion = "未知版本",
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                                DeviceID = "AudioMedia_" + obj["DeviceID"]?.ToString(),
                                DriverDate = "未知日期",
                                Status = GetPnPStatus(obj["ConfigManagerErrorCode"]?.ToString())
                            });
                        }
                    }
                    catch { }
                }
            }
            catch { }

            // 方式4: 从已安装的音频驱动程序中获取详细信息
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceClass='MEDIA' OR DeviceClass='Audio'");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var name = obj["DeviceName"]?.ToString();
                        var driverName = obj["DriverName"]?.ToString();
                        
                        if (string.IsNullOrWhiteSpace(name)) continue;

                        // Same one-way test as the video collector's second pass: the existing
                        // device name must contain the new name, or the existing driver name must
                        // contain the new driver name.
                        if (!drivers.Any(d => d.DeviceName.Contains(name) || 
                                            (driverName != null && d.DriverName.Contains(driverName))))
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = "音频",
                                DeviceName = name,
                                DriverName = driverName ?? "音频驱动程序",
                                DriverVersion = obj["DriverVersion"]?.ToString() ?? "未知版本",
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                                DeviceID = "AudioSigned_" + obj["DeviceID"]?.ToString(),
                                DriverDate = ParseDate(obj["DriverDate"]),
                                Status = DriverStatus.Normal
                            });
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return drivers;
        }

        // 获取网络设备信息
        private List<DriverInfo> GetNetworkAdapters()
        {
            // Two passes: every Win32_NetworkAdapter object first, then PnP entities whose class
            // is Net or contains Network and whose names are not already listed, using the two-way
            // containment test.
            var drivers = new List<DriverInfo>();

            // 方式1: 直接查询网络适配器
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_NetworkAdapter");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var name = obj["Name"]?.ToString() ?? "未知网络适配器";
                        var desc = obj["Description"]?.ToString() ?? "";
                        var netEnabled = obj["NetEnabled"];
                        var macAddress = obj["MACAddress"]?.ToString();

                        if (string.IsNullOrWhiteSpace(name)) continue;

                        // The driver-name column holds Description, which is empty rather than a
                        // fallback text when WMI has none. Status comes from the adapter's
                        // ConfigManagerErrorCode through GetPnPStatus.
                        drivers.Add(new DriverInfo
                        {
                            Category = "联网和I/O",
                            DeviceName = name,
                            DriverName = desc,
                            DriverVersion = "未知版本",
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                            DeviceID = "Network_" + obj["DeviceID"]?.ToString(),
                            DriverDate = "未知日期",
                            Status = GetPnPStatus(obj["ConfigManagerErrorCode"]?.ToString())
                        });
                    }
                    catch { }
                }
            }
            catch { }

            // 方式2: 查询即插即用网络设备
            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_PnPEntity WHERE PNPClass='Net' OR PNPClass LIKE '%Network%'");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var name = obj["Name"]?.ToString();
                        if (string.IsNullOrWhiteSpace(name)) continue;

                        // Ordinal two-way containment, as in the audio passes. A PnP entity whose
                        // name contains, or is contained in, an adapter name from the first pass
                        // is skipped.
                        if (!drivers.Any(d => d.DeviceName.Contains(name) || name.Contains(d.DeviceName)))
                        {
                            drivers.Add(new DriverInfo
                            {
                                Category = "联网和I/O",
                                DeviceName = name,
                                DriverName = obj["Description"]?.ToString() ?? "网络适配器驱动",
                                DriverVersion = "未知版本",
                                Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                                DeviceID = "NetPnP_" + obj["DeviceID"]?.ToString(),
                                DriverDate = "未知日期",
                                Status = GetPnPStatus(obj["ConfigManagerErrorCode"]?.ToString())
                            });
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return drivers;
        }

        // 获取内存设备信息
        private List<DriverInfo> GetMemoryDevices()
        {
            // Lists one row per installed memory module. Only when that yields no rows does it
            // fall back to a single total from the computer-system class.
            var drivers = new List<DriverInfo>();

            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_PhysicalMemory");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var capacity = obj["Capacity"]?.ToString();
                        var memorySize = "未知";
                        if (!string.IsNullOrEmpty(capacity) && ulong.TryParse(capacity, out ulong bytes))
                        {
                            // The divisor is 1073741824, so the size is whole GiB rounded down:
                            // 17179869184 bytes shows "16 GB", and anything below 1073741824 bytes
                            // shows "0 GB". A missing or non-numeric capacity keeps the unknown
                            // text.
                            memorySize = $"{bytes / (1024 * 1024 * 1024)} GB";
                        }

                        // The driver-name and version columns are reused for the module's part
                        // number and serial number, and the id uses DeviceLocator after the
                        // Memory_ prefix.
                        drivers.Add(new DriverInfo
                        {
                            Category = "内存",
                            DeviceName = memorySize,
                            DriverName = obj["PartNumber"]?.ToString() ?? "物理内存",
                            DriverVersion = obj["SerialNumber"]?.ToString() ?? "未知版本",
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                            DeviceID = "Memory_" + obj["DeviceLocator"]?.ToString(),
                            DriverDate = "未知日期",
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
            catch { }

            // 如果没有获取到内存信息,尝试通过计算机系统信息获取
            if (drivers.Count == 0)
            {
                // Reached only when the module query added no rows, whether it failed or returned
                // nothing. One summary row is added per Win32_ComputerSystem object, always with
                // the fixed id Memory_Total.
                try
                {
                    using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                        "SELECT * FROM Win32_ComputerSystem");
                    
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        try
                        {
                            var totalMemory = obj["TotalPhysicalMemory"]?.ToString();
                            var memorySize = "未知";
                            if (!string.IsNullOrEmpty(totalMemory) && ulong.TryParse(totalMemory, out ulong bytes))
                            {
                                // Same truncating division: for example, 17032204288 bytes gives
                                // 15.86, which shows as "15 GB".
                                memorySize = $"{bytes / (1024 * 1024 * 1024)} GB";
                            }

                            drivers.Add(new DriverInfo
                            {
                                Category = "内存",
                                DeviceName = memorySize,
                                DriverName = "系统内存",
                                DriverVersion = "未知版本",
                                Manufacturer = "系统",
                                DeviceID = "Memory_Total",
                                DriverDate = "未知日期",
                                Status = DriverStatus.Normal
                            });
                        }
                        catch { }
                    }
                }
                catch { }
            }

            return drivers;
        }

        // 获取磁盘驱动器信息
        private List<DriverInfo> GetDiskDrives()
        {
            // One row per Win32_DiskDrive object. The size goes into the driver-name column and
            // the firmware revision into the version column.
            var drivers = new List<DriverInfo>();

            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_DiskDrive");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var size = obj["Size"]?.ToString();
                        var diskSize = "未知";
                        if (!string.IsNullOrEmpty(size) && ulong.TryParse(size, out ulong bytes))
                        {
                            // Whole GiB rounded down, for example 512110190592 bytes is 476.94 and
                            // shows "476 GB". A missing or unparsable size keeps the unknown text.
                            diskSize = $"{bytes / (1024 * 1024 * 1024)} GB";
                        }

                        drivers.Add(new DriverInfo
                        {
                            Category = "存储",
                            DeviceName = obj["Model"]?.ToString() ?? "未知磁盘",
                            DriverName = diskSize,
                            DriverVersion = obj["FirmwareRevision"]?.ToString() ?? "未知版本",
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                            DeviceID = "Disk_" + obj["DeviceID"]?.ToString(),
                            DriverDate = "未知日期",
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
            catch { }

            return drivers;
        }

        // 获取已安装的驱动程序信息
        private List<DriverInfo> GetPnPSignedDrivers()
        {
            // Lists signed drivers and assigns each one a category, first from DeviceClass and
            // then from the device name. No date is read, and every row gets Normal status.
            var drivers = new List<DriverInfo>();

            try
            {
                // The query already drops rows without a DeviceName. The check below also drops
                // blank names and any row without a driver name.
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_PnPSignedDriver WHERE DeviceName IS NOT NULL");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var deviceName = obj["DeviceName"]?.ToString();
                        var driverName = obj["DriverName"]?.ToString();
                        var driverVersion = obj["DriverVersion"]?.ToString();
                        var manufacturer = obj["Manufacturer"]?.ToString();
                        var deviceID = obj["DeviceID"]?.ToString();
                        var deviceClass = obj["DeviceClass"]?.ToString();

                        if (string.IsNullOrWhiteSpace(deviceName) || string.IsNullOrWhiteSpace(driverName))
                            continue;

                        // 根据设备类别分类
                        var category = "其他设备";
                        // The class is tested with case-insensitive substring checks in this order,
                        // and the first match wins. A class that merely contains "System" counts
                        // as a processor.
                        if (!string.IsNullOrEmpty(deviceClass))
                        {
                            if (deviceClass.Contains("Display", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Video", StringComparison.OrdinalIgnoreCase))
                                category = "显卡";
                            else if (deviceClass.Contains("Net", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Network", StringComparison.OrdinalIgnoreCase))
                                category = "联网和I/O";
                            else if (deviceClass.Contains("Audio", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Sound", StringComparison.OrdinalIgnoreCase))
                                category = "音频";
                            else if (deviceClass.Contains("Disk", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Storage", StringComparison.OrdinalIgnoreCase))
                                category = "存储";
                            else if (deviceClass.Contains("System", StringComparison.OrdinalIgnoreCase) || deviceClass.Contains("Processor", StringComparison.OrdinalIgnoreCase))
                                category = "处理器";
                        }

                        // 如果没有设备类别,根据设备名称推断
                        if (category == "其他设备")
                        {
                            // Reached only when the class test found no match, including rows with
                            // no class at all. These tests use ordinal, case-sensitive substrings
                            // in order, and the first match wins. The vendor tokens in the first
                            // test send a device straight to the display group before the later
                            // tests are tried.
                            if (deviceName.Contains("NVIDIA") || deviceName.Contains("AMD") || 
                                (deviceName.Contains("Intel") && (deviceName.Contains("Graphics") || deviceName.Contains("GPU"))))
                                category = "显卡";
                            else if (deviceName.Contains("Realtek") || (deviceName.Contains("Intel") && deviceName.Contains("Ethernet")) ||
                                    deviceName.Contains("Wireless") || deviceName.Contains("Wi-Fi"))
                                category = "联网和I/O";
                            else if (deviceName.Contains("Audio") || deviceName.Contains("Sound") || 
                                    deviceName.Contains("Conexant") || (deviceName.Contains("Realtek") && deviceName.Contains("Audio")))
                                category = "音频";
                        }

                        drivers.Add(new DriverInfo
                        {
                            Category = category,
                            DeviceName = deviceName,
                            DriverName = driverName,
                            DriverVersion = driverVersion ?? "未知版本",
                            Manufacturer = manufacturer ?? "未知厂商",
                            DeviceID = "PnPSigned_" + deviceID,
                            DriverDate = "未知日期",
                            Status = DriverStatus.Normal
                        });
                    }
                    catch { }
                }
            }
            catch { }

            return drivers;
        }

        // 获取其他设备信息
        private List<DriverInfo> GetOtherDevices()
        {
            // Lists working PnP entities that the other collectors may not cover. The WHERE clause
            // keeps only error code 0, so every row from here is Normal.
            var drivers = new List<DriverInfo>();

            try
            {
                using var searcher = new ManagementObjectSearcher("root\\CIMV2", 
                    "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode=0");
                
                foreach (ManagementObject obj in searcher.Get())
                {
                    try
                    {
                        var name = obj["Name"]?.ToString();
                        var deviceClass = obj["PNPClass"]?.ToString();

                        if (string.IsNullOrWhiteSpace(name)) continue;

                        // 跳过系统基础设备
                        if (name.Contains("Microsoft") || name.Contains("PCI Express") || 
                            name.Contains("ACPI") || name.Contains("USB Root Hub") ||
                            name.Contains("Composite"))
                            continue;

                        var category = "其他设备";
                        // PNPClass is checked case-sensitively in this order, and the first match
                        // wins. A missing class, or one containing none of the three tokens, stays
                        // in the other-devices group.
                        if (!string.IsNullOrEmpty(deviceClass))
                        {
                            if (deviceClass.Contains("Bluetooth"))
                                category = "蓝牙设备";
                            else if (deviceClass.Contains("HID"))
                                category = "输入设备";
                            else if (deviceClass.Contains("USB"))
                                category = "USB设备";
                        }

                        drivers.Add(new DriverInfo
                        {
                            Category = category,
                            DeviceName = name ?? "未知设备",
                            DriverName = obj["Description"]?.ToString() ?? "设备驱动",
                            DriverVersion = "未知版本",
                            Manufacturer = obj["Manufacturer"]?.ToString() ?? "未知厂商",
                            DeviceID = "PnP_" + obj["DeviceID"]?.ToString(),
                            DriverDate = "未知日期",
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
        /// Only a DateTime, or a DMTF string as WMI returns it (e.g. 20230615000000.000000-000, the
        /// date is its first eight digits), becomes a yyyy-MM-dd date. A null or any other value
        /// gives the unknown-date text.
        /// </summary>
        private string ParseDate(object dateObj)
        {
            try
            {
                if (dateObj is DateTime dt)
                    return dt.ToString("yyyy-MM-dd");
                
                string? dateStr = dateObj as string;
                // A string shorter than eight characters makes the range expression throw, and the
                // catch returns the unknown-date text. Anything after the eighth character, such
                // as the time and offset, is ignored.
                if (dateStr != null && DateTime.TryParseExact(dateStr[..8], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
                    return parsedDate.ToString("yyyy-MM-dd");
            }
            catch { }

            return "未知日期";
        }

        /// <summary>
        /// Maps ConfigManagerErrorCode text to a status. Null, empty or non-numeric text gives
        /// Normal, "0" gives Normal, and any other integer, such as "1", gives Problem. It never
        /// returns Outdated.
        /// </summary>
        private DriverStatus GetPnPStatus(string? errorCode)
        {
            if (string.IsNullOrEmpty(errorCode)) return DriverStatus.Normal;

            if (int.TryParse(errorCode, out int code))
            {
                if (code == 0) return DriverStatus.Normal;
                return DriverStatus.Problem;
            }

            return DriverStatus.Normal;
        }

        /// <summary>
        /// Recomputes all four counts from the full list on every scan, so an empty list sets them
        /// all to zero. It is called inside the dispatcher callback, so the property notifications
        /// are raised on the UI thread.
        /// </summary>
        private void UpdateStatistics(List<DriverInfo> drivers)
        {
            TotalDevices = drivers.Count;
            NormalDevices = drivers.Count(d => d.Status == DriverStatus.Normal);
            OutdatedDevices = drivers.Count(d => d.Status == DriverStatus.Outdated);
            ProblemDevices = drivers.Count(d => d.Status == DriverStatus.Problem);
        }

        /// <summary>
        /// Rebuilds the panel from scratch. It adds one bold heading per category, ordered by the
        /// category text with the default string comparer, followed by that category's rows in the
        /// order GetAllDrivers produced them, since GroupBy keeps element order.
        /// </summary>
        private void DisplayDrivers(List<DriverInfo> drivers)
        {
            _driversStackPanel.Children.Clear();

            var groupedDrivers = drivers.GroupBy(d => d.Category).OrderBy(g => g.Key);

            foreach (var group in groupedDrivers)
            {
                // 分类标题
                var categoryTitle = new TextBlock
                {
                    Text = group.Key,
                    FontSize = 16,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromRgb(17, 24, 39)),
                    Margin = new Thickness(0, 16, 0, 8)
                };
                _driversStackPanel.Children.Add(categoryTitle);

                // 驱动列表项
                foreach (var driver in group)
                {
                    var driverRow = new Grid
                    {
                        Margin = new Thickness(8, 0, 0, 8)
                    };

                    // The device name takes the remaining width; the driver name, version, date
                    // and status columns are fixed at 200, 180, 150 and 120 units. Each row is its
                    // own Grid, so the fixed widths are what line the columns up across rows.
                    driverRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    driverRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
                    driverRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
                    driverRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
                    driverRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });

                    // These local functions close over this iteration's driverRow, so each row's
                    // hover handlers recolor only that row. The hover brush is blue at alpha 20
                    // out of 255, a faint tint.
                    void OnDriverRowMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
                    {
                        driverRow.Background = new SolidColorBrush(Color.FromArgb(20, 59, 130, 246));
                    }

                    void OnDriverRowMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
                    {
                        driverRow.Background = Brushes.Transparent;
                    }

                    driverRow.MouseEnter += OnDriverRowMouseEnter;
                    driverRow.MouseLeave += OnDriverRowMouseLeave;

                    // 设备名称
                    var deviceNameText = new TextBlock
                    {
                        Text = driver.DeviceName,
                        FontSize = 13,
                        Foreground = new SolidColorBrush(Color.FromRgb(31, 41, 55)),
                        ToolTip = driver.DeviceName,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    };
                    Grid.SetColumn(deviceNameText, 0);
                    driverRow.Children.Add(deviceNameText);

                    // 驱动名称
                    var driverNameText = new TextBlock
                    {
                        Text = driver.DriverName,
                        FontSize = 13,
                        Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128)),
                        ToolTip = driver.DriverName,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    };
                    Grid.SetColumn(driverNameText, 1);
                    driverRow.Children.Add(driverNameText);

                    // 驱动版本
                    var driverVersionText = new TextBlock
                    {
                        Text = driver.DriverVersion,
                        FontSize = 13,
                        Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128)),
                        ToolTip = driver.DriverVersion
                    };
                    Grid.SetColumn(driverVersionText, 2);
                    driverRow.Children.Add(driverVersionText);

                    // 驱动日期
                    var driverDateText = new TextBlock
                    {
                        Text = driver.DriverDate,
                        FontSize = 13,
                        Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128))
                    };
                    Grid.SetColumn(driverDateText, 3);
                    driverRow.Children.Add(driverDateText);

                    // 状态
                    var statusPanel = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Center
                    };

                    var statusIcon = new Wpf.Ui.Controls.SymbolIcon
                    {
                        Width = 16,
                        Height = 16,
                        Margin = new Thickness(0, 0, 6, 0)
                    };

                    var statusText = new TextBlock
                    {
                        FontSize = 12,
                        FontWeight = FontWeights.Medium
                    };

                    // Each status gives its icon and text the same color and label. All three
                    // DriverStatus members have a case, so every row gets a symbol and a label.
                    switch (driver.Status)
                    {
                        case DriverStatus.Normal:
                            statusIcon.Symbol = Wpf.Ui.Common.SymbolRegular.CheckmarkCircle24;
                            statusIcon.Foreground = new SolidColorBrush(Color.FromRgb(5, 150, 105));
                            statusText.Text = "正常";
                            statusText.Foreground = new SolidColorBrush(Color.FromRgb(5, 150, 105));
                            break;
                        case DriverStatus.Outdated:
                            statusIcon.Symbol = Wpf.Ui.Common.SymbolRegular.Warning24;
                            statusIcon.Foreground = new SolidColorBrush(Color.FromRgb(217, 119, 6));
                            statusText.Text = "需更新";
                            statusText.Foreground = new SolidColorBrush(Color.FromRgb(217, 119, 6));
                            break;
                        case DriverStatus.Problem:
                            statusIcon.Symbol = Wpf.Ui.Common.SymbolRegular.ErrorCircle24;
                            statusIcon.Foreground = new SolidColorBrush(Color.FromRgb(220, 38, 38));
                            statusText.Text = "有问题";
                            statusText.Foreground = new SolidColorBrush(Color.FromRgb(220, 38, 38));
                            break;
                    }

                    statusPanel.Children.Add(statusIcon);
                    statusPanel.Children.Add(statusText);
                    Grid.SetColumn(statusPanel, 4);
                    driverRow.Children.Add(statusPanel);

                    _driversStackPanel.Children.Add(driverRow);
                }
            }
        }

        /// <summary>
        /// Replaces whatever the panel shows with an indeterminate progress ring and a scanning
        /// message. It is called on the UI thread before the worker thread starts.
        /// </summary>
        private void ShowLoadingState()
        {
            _driversStackPanel.Children.Clear();

            var loadingPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };

            var progressRing = new Wpf.Ui.Controls.ProgressRing
            {
                Width = 26,
                Height = 26,
                IsIndeterminate = true,
                Foreground = new SolidColorBrush(Color.FromRgb(59, 130, 246)),
                Margin = new Thickness(0, 0, 8, 0)
            };

            var loadingText = new TextBlock
            {
                Text = "正在扫描设备驱动...",
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(107, 114, 128)),
                VerticalAlignment = VerticalAlignment.Center
            };

            loadingPanel.Children.Add(progressRing);
            loadingPanel.Children.Add(loadingText);
            _driversStackPanel.Children.Add(loadingPanel);
        }

        /// <summary>
        /// Clears the panel and shows a centered message asking the user to refresh.
        /// LoadDriverInfoAsync calls this only when the merged list is empty.
        /// </summary>
        private void ShowEmptyState()
        {
            _driversStackPanel.Children.Clear();

            var emptyText = new TextBlock
            {
                Text = "未检测到驱动信息，请尝试刷新",
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(156, 163, 175)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };
            _driversStackPanel.Children.Add(emptyText);
        }

        /// <summary>
        /// Clears the panel and shows the exception message after a fixed prefix, in red.
        /// </summary>
        private void ShowErrorState(string errorMessage)
        {
            _driversStackPanel.Children.Clear();

            var errorText = new TextBlock
            {
                Text = "加载驱动信息失败: " + errorMessage,
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(220, 38, 38)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };
            _driversStackPanel.Children.Add(errorText);
        }
    }
}
