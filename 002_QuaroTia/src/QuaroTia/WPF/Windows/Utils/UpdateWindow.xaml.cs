/*
 * Reads the update UpdateChecker holds once, when built, to fill the version and notes and enable
 * the download button; with no update both texts stay empty and the button stays disabled.
 */
using System.Diagnostics;
using System.Windows;
using QuaroTia.Lib;
using QuaroTia.Lib.Utils;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Windows.Utils
{
    /// <summary>
    /// Shows the update UpdateChecker holds: its version, its notes and a button that opens its URL.
    /// </summary>
    public partial class UpdateWindow : BaseWindow
    {
        private readonly UpdateChecker _updateChecker = IoCContainer.Resolve<UpdateChecker>();

        public UpdateWindow()
        {
            InitializeComponent();

            var update = _updateChecker.Update;
            _versionText.Text = update is null ? string.Empty : string.Format(Resource.MainWindow_UpdateAvailableWithVersion, update.VersionNumber);
            _notesText.Text = update?.Description ?? string.Empty;
            _downloadButton.IsEnabled = update is not null;
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads Update at click time, so a cleared update does nothing; UseShellExecute
            // lets the shell open the URL with its default handler.
            if (_updateChecker.Update is { } update)
                Process.Start(new ProcessStartInfo(update.Url) { UseShellExecute = true });
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
