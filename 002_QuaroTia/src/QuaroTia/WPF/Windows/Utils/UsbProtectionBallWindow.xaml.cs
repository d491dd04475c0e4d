/*
 * Shows a small floating panel for one removable drive, letting the user scan it, open it in the
 * shell or eject it, and reports each outcome as a published notification. The constructor fills
 * the labels and reads used and total capacity, first through DriveInfo and then through a WMI
 * query, before placing the window near the bottom-right of the work area. A flag lets only one
 * scan run per window at a time. Ejecting opens the raw volume through kernel32, then locks,
 * dismounts and ejects it, and closes the window only when every step succeeds.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using QuaroTia.Lib.Services;
using IoCContainer = QuaroTia.Lib.IoCContainer;
using System.IO;
using System.Management;
using System.Diagnostics;
using QuaroTia.Lib.Messaging;
using QuaroTia.Lib.Messaging.Messages;

namespace QuaroTia.WPF.Windows.Utils
{
    public partial class UsbProtectionBallWindow : Window
    {
        /// <summary>
        /// Resolved when the window is constructed; ScanFileAsync receives the drive root as its
        /// path.
        /// </summary>
        private readonly WindowsSecurityService _securityService = IoCContainer.Resolve<WindowsSecurityService>();
        /// <summary>
        /// Stays set for the whole scan, including the await, so a second click that arrives before
        /// the button is disabled is ignored.
        /// </summary>
        private bool _isScanning = false;
        private const uint IOCTL_STORAGE_EJECT_MEDIA = 0x2D4808;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            FileShare dwShareMode,
            IntPtr lpSecurityAttributes,
            FileMode dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            IntPtr lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Kept exactly as passed, such as "E:\"; each method that needs "E:" or "E" trims its own
        /// copy.
        /// </summary>
        public string DriveLetter { get; }
        public string DriveName { get; }

        public UsbProtectionBallWindow(string driveLetter, string driveName)
        {
            // Must run first, because the following steps write to named XAML elements.
            InitializeComponent();
            
            DriveLetter = driveLetter;
            DriveName = driveName;

            // 设置UI
            DriveLetterText.Text = WPF.Resources.LocalizedStrings.Format("UsbProtectionBallWindow_ValueDisk", driveLetter.TrimEnd('\\'));
            DriveNameText.Text = driveName;
            // Runs after DriveLetter is assigned, because it reads the property rather than the
            // parameter.
            UpdateDriveMemoryInfo();

            PositionWindow();
        }

        /// <summary>
        /// Uses 1024-based units; terabytes keep one decimal and smaller units are whole numbers.
        /// For 500,000,000,000 bytes the terabyte test fails (the threshold is 1,099,511,627,776),
        /// and 500e9 / 1,073,741,824 = 465.66, giving "466G". Anything below 1 MiB falls through to
        /// kilobytes, so 300 bytes becomes "0K". Math.Round here rounds halves to even.
        /// </summary>
        private static string FormatCapacity(double bytes)
        {
            if (bytes >= 1024.0 * 1024.0 * 1024.0 * 1024.0)
            {
                return $"{Math.Round(bytes / (1024.0 * 1024.0 * 1024.0 * 1024.0), 1)}T";
            }
            if (bytes >= 1024.0 * 1024.0 * 1024.0)
            {
                return $"{Math.Round(bytes / (1024.0 * 1024.0 * 1024.0))}G";
            }
            if (bytes >= 1024.0 * 1024.0)
            {
                return $"{Math.Round(bytes / (1024.0 * 1024.0))}M";
            }
            return $"{Math.Round(bytes / 1024.0)}K";
        }

        private void UpdateDriveMemoryInfo()
        {
            // DriveInfo and the WMI DeviceID both use the "E:" form, so the trailing backslash is
            // removed once here.
            string normalized = DriveLetter.TrimEnd('\\');
            try
            {
                var drive = new DriveInfo(normalized);
                // A drive that is not ready, or a DriveInfo call that throws, drops to the WMI
                // fallback instead of showing an error.
                if (drive.IsReady)
                {
                    double free = drive.AvailableFreeSpace;
                    double total = drive.TotalSize;
                    // Used space is total minus available free space, and both values go through
                    // FormatCapacity, e.g. "12G/58G".
                    string usedStr = FormatCapacity(total - free);
                    string totalStr = FormatCapacity(total);
                    MemoryText.Text = $"{usedStr}/{totalStr}";
                    return;
                }
            }
            catch (Exception) { }

            try
            {
                // Backslashes and single quotes are escaped so the value cannot end the quoted WQL
                // string literal early.
                string escaped = normalized.Replace("\\", "\\\\").Replace("'", "\\'");
                using var searcher = new ManagementObjectSearcher($"SELECT * FROM Win32_LogicalDisk WHERE DeviceID='{escaped}'");
                // The first instance that reports both FreeSpace and Size wins; instances with a
                // null value are skipped.
                foreach (ManagementObject mo in searcher.Get())
                {
                    var freeObj = mo["FreeSpace"];
                    var sizeObj = mo["Size"];
                    if (freeObj != null && sizeObj != null)
                    {
                        double free = Convert.ToDouble(freeObj);
                        double total = Convert.ToDouble(sizeObj);
                        string usedStr = FormatCapacity(total - free);
                        string totalStr = FormatCapacity(total);
                        MemoryText.Text = $"{usedStr}/{totalStr}";
                        return;
                    }
                }
            }
            catch (Exception) { }

            // Reached when both sources fail or return nothing, so the label never keeps its XAML
            // default.
            MemoryText.Text = "0G/0G";
        }

        private void PositionWindow()
        {
            // WorkArea excludes the taskbar. The window sits 20 px left of its right edge and 100
            // px above its bottom. This uses Width and Height, so it relies on those being set
            // explicitly, because actual sizes are not known before layout.
            var workArea = SystemParameters.WorkArea;
            Left = workArea.Right - Width - 20;
            Top = workArea.Bottom - Height - 100;
        }

        /// <summary>
        /// This is an async void handler, so every exception from the scan is caught here; one
        /// escaping would be rethrown on the UI dispatcher.
        /// </summary>
        private async void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isScanning) return;
            _isScanning = true;
            // The finally block restores both this and the flag, whatever the scan's outcome.
            ScanButton.IsEnabled = false;

            try
            {
                ShowToastNotification(WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_StartScanning"), WPF.Resources.LocalizedStrings.Format("UsbProtectionBallWindow_ScanningValueDrive", DriveLetter), false);
                
                // Execution continues on the UI thread after the await, so the toast calls and
                // button updates need no dispatching.
                var result = await _securityService.ScanFileAsync(DriveLetter);

                if (result.HasThreat)
                {
                    ShowToastNotification(WPF.Resources.LocalizedStrings.Get("Common_ThreatDetected"), WPF.Resources.LocalizedStrings.Format("UsbProtectionBallWindow_ThreatDetectedInValueDrive", DriveLetter), true);
                }
                else
                {
                    ShowToastNotification(WPF.Resources.LocalizedStrings.Get("Common_ScanCompleted"), WPF.Resources.LocalizedStrings.Format("UsbProtectionBallWindow_ValueDiskScanCompletedNoThreatsFound", DriveLetter), false);
                }
            }
            catch (Exception)
            {
                ShowToastNotification(WPF.Resources.LocalizedStrings.Get("Common_ScanFailed"), WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_AnErrorOccurredWhileScanningTheUSBFlashDrive"), true);
            }
            finally
            {
                _isScanning = false;
                ScanButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// UseShellExecute lets the shell open the drive root as a folder window; Process.Start
        /// with a directory path fails without it.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = DriveLetter,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception)
            {
                ShowToastNotification(WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_OpenFailed"), WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_UnableToOpenUSBDrive"), true);
            }
        }

        private void EjectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (EjectDrive(DriveLetter))
                {
                    ShowToastNotification(WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_PopUpSuccessfully"), WPF.Resources.LocalizedStrings.Format("UsbProtectionBallWindow_ValueDiskEjected", DriveLetter), false);
                    // The window closes only after a successful eject; on failure it stays open so
                    // the user can retry.
                    Close();
                }
                else
                {
                    ShowToastNotification(WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_PopupFailed"), WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_UnableToEjectUsbDrive"), true);
                }
            }
            catch (Exception)
            {
                ShowToastNotification(WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_PopupFailed"), WPF.Resources.LocalizedStrings.Get("UsbProtectionBallWindow_AnErrorOccurredWhileEjectingTheUSBFlashDrive"), true);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Accepts "E:\", "E:" or "E" and opens the volume as \\.\E:. Returns false if the volume
        /// cannot be opened or locked; once it is open, the handle is closed on every path.
        /// </summary>
        private bool EjectDrive(string driveLetter)
        {
            // "E:\", "E:" and "E" all reduce to "E", which then becomes the device path \\.\E: .
            string normalized = driveLetter.TrimEnd('\\').TrimEnd(':');
            string volumePath = $"\\\\.\\{normalized}:";
            IntPtr handle = CreateFile(
                volumePath,
                0x80000000u | 0x40000000u, // GENERIC_READ | GENERIC_WRITE
                FileShare.ReadWrite,
                IntPtr.Zero,
                FileMode.Open,
                0,
                IntPtr.Zero);

            // CreateFile reports failure as INVALID_HANDLE_VALUE (-1); zero is also treated as
            // failure.
            if (handle == IntPtr.Zero || handle == new IntPtr(-1))
            {
                return false;
            }

            try
            {
                uint bytesReturned;
                // The volume is locked (FSCTL_LOCK_VOLUME) and dismounted (FSCTL_DISMOUNT_VOLUME)
                // first, so its cached writes are flushed; while a file on it is open the lock
                // fails and nothing is ejected.
                if (!DeviceIoControl(handle, 0x00090018, IntPtr.Zero, 0, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero)
                    || !DeviceIoControl(handle, 0x00090020, IntPtr.Zero, 0, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero))
                    return false;

                // Reached only when both lock and dismount returned true; the eject result becomes
                // the method's result.
                return DeviceIoControl(handle, IOCTL_STORAGE_EJECT_MEDIA, IntPtr.Zero, 0, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero);
            }
            finally
            {
                // Runs on every return from the try, so the volume lock is released with the
                // handle even after a failed step.
                CloseHandle(handle);
            }
        }

        /// <summary>
        /// Publishing failures are swallowed so a notification problem never turns a finished scan
        /// or eject into an error path. The ExternalMediaShield type tags every message from this
        /// window.
        /// </summary>
        private void ShowToastNotification(string title, string body, bool isWarning)
        {
            try
            {
                MessagingCenter.Publish(new NotificationMessage(QuaroTia.Lib.NotificationType.ExternalMediaShield, title, body, isWarning));
            }
            catch (Exception) { }
        }
    }
}
