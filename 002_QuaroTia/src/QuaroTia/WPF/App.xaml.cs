using System.Windows;
using QuaroTia.Lib;
using QuaroTia.Lib.Listeners;
using QuaroTia.Lib.Messaging;
using QuaroTia.Lib.Messaging.Messages;
using QuaroTia.Lib.Utils;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Utils;
using QuaroTia.WPF.Windows;
using QuaroTia.WPF.Windows.Utils;

namespace QuaroTia.WPF
{
    /// <summary>
    /// Builds the container, shows published notifications, then shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private readonly RemovableDriveListener _driveListener = new();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log.Instance.IsTraceEnabled = e.Args.Contains("--trace", StringComparer.OrdinalIgnoreCase);
            IoCContainer.Initialize();
            MessagingCenter.Subscribe<NotificationMessage>(message => Dispatcher.Invoke(() => ShowNotification(message)));

            // A removable drive plugged in while the app runs gets its protection ball.
            _driveListener.DriveArrived += (_, drive) => Dispatcher.Invoke(() => new UsbProtectionBallWindow(drive.Name, drive.Label).Show());
            _driveListener.Start();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        /// <summary>
        /// A message carries a title and a body, or only the version of an available update.
        /// </summary>
        private static void ShowNotification(NotificationMessage message)
        {
            ScreenHelper.UpdateScreenInfos();
            if (ScreenHelper.PrimaryScreen is not { } screen)
                return;

            var (title, body) = message.Args.Length >= 2
                ? (message.Args[0].ToString() ?? string.Empty, message.Args[1].ToString() ?? string.Empty)
                : (LocalizedStrings.Get("AppName"), string.Format(Resource.MainWindow_UpdateAvailableWithVersion, message.Args.FirstOrDefault()));
            new WindowsStyleNotificationWindow(title, body, screen).Show(5000);
        }
    }
}
