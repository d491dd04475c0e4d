using System.Windows;

namespace QuaroTia.WPF.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Shows the window, restores it when minimized and activates it.
        /// </summary>
        public static void BringToForeground(this Window window)
        {
            if (!window.IsVisible)
                window.Show();

            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;

            window.Activate();
            window.Focus();
        }
    }
}
