using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using QuaroTia.WPF.Windows.Utils;
using Windows.Win32;
using Windows.Win32.UI.WindowsAndMessaging;

namespace QuaroTia.WPF.Windows.Utils
{
    /// <summary>
    /// Notification window that matches Windows' toast notification style
    /// </summary>
    public partial class WindowsStyleNotificationWindow : Window, INotificationWindow
    {
        private readonly ScreenInfo _screenInfo;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsStyleNotificationWindow"/> class.
        /// </summary>
        /// <param name="title">The notification title.</param>
        /// <param name="body">The notification body.</param>
        /// <param name="screenInfo">Screen information for positioning.</param>
        public WindowsStyleNotificationWindow(string title, string body, ScreenInfo screenInfo)
        {
            InitializeComponent();
            
            _screenInfo = screenInfo;
            
            TitleTextBlock.Text = title;
            BodyTextBlock.Text = body;
            // This must come after InitializeComponent, which creates NotificationCard.
            SetOpaqueBackground();
        }
        
        /// <summary>
        /// Shows the notification window and closes it after the specified time.
        /// </summary>
        /// <param name="closeAfter">Time in milliseconds after which to close the window.</param>
        public void Show(int closeAfter)
        {
            Show();
            
            // Auto-close after specified time
            Task.Delay(closeAfter).ContinueWith(_ => 
            {
                Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        
        /// <summary>
        /// Closes the notification window.
        /// </summary>
        /// <param name="immediate">Ignored; the window is always closed immediately.</param>
        public void Close(bool immediate)
        {
            Close();
        }
        
        /// <summary>
        /// Sets an opaque background brush to prevent Mica/transparency from washing out the notification.
        /// </summary>
        private void SetOpaqueBackground()
        {
            // Prefer the theme's solid background so the toast is readable and fully opaque
            if (Application.Current.TryFindResource("SolidBackgroundFillColorBaseBrush") is SolidColorBrush solidBrush)
            {
                var color = solidBrush.Color;
                // The alpha is forced to 255 so that a translucent theme colour still gives an
                // opaque card.
                NotificationCard.Background = new SolidColorBrush(Color.FromArgb(255, color.R, color.G, color.B));
                return;
            }
            
            // Fallback to a neutral, non-transparent color
            NotificationCard.Background = new SolidColorBrush(Color.FromRgb(243, 243, 243));
        }

        /// <summary>
        /// Positions the notification at bottom-right of the work area.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This runs at Loaded because ActualWidth and ActualHeight are only valid after
            // layout, and the height comes from SizeToContent.
            PositionBottomRight();
        }
        
        /// <summary>
        /// Handles mouse left button down to close the notification.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Close on click
            Close();
        }
        
        /// <summary>
        /// Handles close button click to dismiss the notification.   
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }
        
        /// <summary>
        /// Positions the toast window so it sits in the bottom-right of the monitor work area.
        /// </summary>
        private void PositionBottomRight()
        {
            // 96 DPI is scale 1.0; the DpiX and DpiY values of _screenInfo set the scale.
            var dpiX = _screenInfo.DpiX / 96d;
            var dpiY = _screenInfo.DpiY / 96d;

            // WorkArea and ActualWidth/ActualHeight are combined in the same units and then scaled
            // to device pixels for SetWindowPos. For example, at 144 DPI the scale is 1.5, so
            // (1280 - 364 - 12) * 1.5 = 1356.
            var x = (_screenInfo.WorkArea.Right - ActualWidth - 12) * dpiX;
            var y = (_screenInfo.WorkArea.Bottom - ActualHeight - 12) * dpiY;

            // SWP_NOSIZE makes the zero cx and cy ignored, and SWP_NOACTIVATE leaves focus where
            // it is, as ShowActivated="False" does. The default insert-after handle is HWND_TOP.
            PInvoke.SetWindowPos(
                (global::Windows.Win32.Foundation.HWND)new System.Windows.Interop.WindowInteropHelper(this).Handle,
                default,
                (int)x,
                (int)y,
                0,
                0,
                SET_WINDOW_POS_FLAGS.SWP_NOSIZE | SET_WINDOW_POS_FLAGS.SWP_NOACTIVATE);
        }
    }
}
