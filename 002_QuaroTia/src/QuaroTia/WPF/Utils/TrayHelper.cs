using System.Windows.Forms;
using QuaroTia.Lib;
using QuaroTia.Lib.Settings;
using QuaroTia.WPF.Extensions;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Windows;

namespace QuaroTia.WPF.Utils
{
    /// <summary>
    /// The notification-area icon: a double click or "Open" shows the main window, the acceleration
    /// ball item switches the ball on or off, "Check for updates" runs a manual update check, "Exit"
    /// closes the window for real.
    /// </summary>
    public class TrayHelper : IDisposable
    {
        private readonly NotifyIcon _notifyIcon;

        public TrayHelper(MainWindow window)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add(Resource.Open, null, (_, _) => window.BringToForeground());
            // The one switch for the acceleration ball; its tick follows the saved setting, which
            // the ball's own Hide clears too.
            var ballItem = new ToolStripMenuItem(LocalizedStrings.Get("TrayHelper_AccelerationBall"), null, (_, _) => window.ToggleAccelerationBall());
            menu.Items.Add(ballItem);
            menu.Opening += (_, _) => ballItem.Checked = IoCContainer.Resolve<ApplicationSettings>().Store.AccelerationBallEnabled;
            // The manual check starts before the window shows, so it is not dropped for the automatic
            // check that showing the window starts; its result appears in the window's snackbar.
            menu.Items.Add(Resource.SettingsPage_CheckUpdatesButton_Content, null, (_, _) =>
            {
                window.CheckForUpdates(true);
                window.BringToForeground();
            });
            menu.Items.Add(Resource.Exit, null, (_, _) =>
            {
                window.SuppressClosingEventHandler = true;
                window.Close();
            });

            _notifyIcon = new NotifyIcon
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath!),
                Text = window.TrayTooltipEnabled ? LocalizedStrings.Get("AppName") : string.Empty,
                ContextMenuStrip = menu,
                Visible = true,
            };
            _notifyIcon.DoubleClick += (_, _) => window.BringToForeground();
        }

        public void Dispose()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }
    }
}
