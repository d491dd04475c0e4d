/*
 * Fills its fields once loaded: first the machine name and serial number, then the hardware
 * summary read on a pool thread, each await resuming on the UI thread so the controls can be set.
 */
using QuaroTia.Lib.Utils;
using QuaroTia.WPF.Service;

namespace QuaroTia.WPF.Windows.Utils
{
    /// <summary>
    /// The machine's name and serial number, and the hardware summary.
    /// </summary>
    public partial class DeviceInformationWindow : BaseWindow
    {
        public DeviceInformationWindow()
        {
            InitializeComponent();
            Loaded += async (_, _) =>
            {
                var machineInformation = await Compatibility.GetMachineInformationAsync();
                _deviceText.Text = machineInformation.Name;
                _serialNumberText.Text = machineInformation.SerialNumber;
                _hardwareContent.Content = await Task.Run(new HardwareInfoService().GetHardwareInfo);
            };
        }
    }
}
