using System.Windows;
using System.Windows.Media;
using QuaroTia.WPF.Windows;
using QuaroTia.WPF.Windows.Utils;
using Wpf.Ui.Common;

namespace QuaroTia.WPF.Utils
{
    /// <summary>
    /// Shows a message in the main window's snackbar, with an icon and colour for its type; while the
    /// sign-in window is open, as plain text in that window's snackbar.
    /// </summary>
    public static class SnackbarHelper
    {
        public static Task ShowAsync(string title, string? message = null, SnackbarType type = SnackbarType.Success)
        {
            // The modal sign-in dialog covers the main window, so while it is open its own snackbar shows the text.
            if (Application.Current?.Windows.OfType<LoginWindow>().FirstOrDefault() is { } loginWindow)
            {
                loginWindow._snackBar.Content = string.IsNullOrEmpty(message) ? title : $"{title}\n{message}";
                return loginWindow._snackBar.ShowAsync();
            }

            if (Application.Current?.MainWindow is not MainWindow mainWindow)
                return Task.CompletedTask;

            (SymbolRegular symbol, Color color) = type switch
            {
                SnackbarType.Success => (SymbolRegular.CheckmarkCircle24, Colors.SeaGreen),
                SnackbarType.Warning => (SymbolRegular.Warning24, Colors.DarkOrange),
                SnackbarType.Error => (SymbolRegular.ErrorCircle24, Colors.IndianRed),
                _ => (SymbolRegular.Info24, Colors.DodgerBlue),
            };
            mainWindow._snackbarIcon.Symbol = symbol;
            mainWindow._snackbarIconBorder.Background = new SolidColorBrush(color);
            mainWindow._snackbarTitle.Text = title;
            mainWindow._snackbarMessage.Text = message ?? string.Empty;
            mainWindow._snackbarMessage.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
            return mainWindow.Snackbar.ShowAsync();
        }
    }
}
