/*
 * Hosts a WebBrowser control that loads a fixed web page when the window is loaded, and keeps the
 * underlying browser's Silent flag on so script error dialogs stay hidden. The flag is reapplied
 * on each navigation and on load completion, because the ActiveX instance it is set on may not
 * exist yet at the first call.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;

namespace QuaroTia.WPF.Windows.Utils
{
    /// <summary>
    /// 保修拉长窗口
    /// 用于显示保修拉长相关信息
    /// </summary>
    public partial class WarrantyExtensionWindow : Window
    {
        public WarrantyExtensionWindow()
        {
            InitializeComponent();

            Loaded += WarrantyExtensionWindow_Loaded;
            _webBrowser.Navigating += WebBrowser_Navigating;
            _webBrowser.LoadCompleted += WebBrowser_LoadCompleted;
        }

        private void WarrantyExtensionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SetSilent(_webBrowser, true);
            _webBrowser.Navigate("https://www.vendor.example/list/408.html");
        }

        private void WebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            SetSilent(_webBrowser, true);
        }

        private void WebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            SetSilent(_webBrowser, true);
        }

        /// <summary>
        /// Reads the non-public ActiveXInstance property by reflection and sets the COM Silent
        /// property on it. A null instance or any reflection failure simply leaves the setting
        /// unchanged.
        /// </summary>
        private void SetSilent(System.Windows.Controls.WebBrowser browser, bool silent)
        {
            if (browser == null) return;
            try
            {
                var axWebBrowser = browser.GetType().InvokeMember("ActiveXInstance",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetProperty,
                    null, browser, null);
                if (axWebBrowser != null)
                {
                    axWebBrowser.GetType().InvokeMember("Silent",
                        System.Reflection.BindingFlags.SetProperty, null,
                        axWebBrowser, new object[] { silent });
                }
            }
            catch { }
        }

        /// <summary>
        /// Takes MouseButtonEventArgs, so it is attached to a mouse event in XAML rather than to a
        /// button Click.
        /// </summary>
        private void CloseButton_Click(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
