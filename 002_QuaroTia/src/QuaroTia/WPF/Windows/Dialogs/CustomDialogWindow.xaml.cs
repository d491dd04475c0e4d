/*
 * A modal message box. Each constructor loads the XAML layout, then sets the title, message text,
 * an optional icon and the cancel button's visibility. The static ShowDialog overloads build an
 * instance with the same arguments and show it modally. The two button handlers decide the result
 * by setting DialogResult before closing.
 */
using System.Windows;
using Wpf.Ui.Controls;
using Wpf.Ui.Common;

namespace QuaroTia.WPF.Windows.Dialogs;

/// <summary>
/// 自定义消息框窗口
/// </summary>
public partial class CustomDialogWindow : Window
{
    public CustomDialogWindow()
    {
        // Only loads the markup, so the title, text, icon and buttons keep whatever the XAML
        // declares.
        InitializeComponent();
    }

    /// <summary>
    /// 仅消息
    /// </summary>
    /// <param name="message"></param>
    public CustomDialogWindow(string message)
    {
        // InitializeComponent must run first, because it creates the named elements such as
        // _messageText; touching them earlier would hit null fields.
        InitializeComponent();
        _messageText.Text = message;
    }

    public CustomDialogWindow(string title, string message)
    {
        InitializeComponent();
        Title = title;
        _messageText.Text = message;
    }

    public CustomDialogWindow(string title, string message, DialogIcon icon)
    {
        InitializeComponent();
        Title = title;
        _messageText.Text = message;
        // Only the constructors that take an icon call SetIcon, so the other constructors leave
        // the icon area as the markup defines it.
        SetIcon(icon);
    }

    public CustomDialogWindow(string title, string message, DialogIcon icon, bool showCancelButton)
    {
        InitializeComponent();
        Title = title;
        _messageText.Text = message;
        SetIcon(icon);
        // This is the only place that changes the cancel button's visibility. Collapsed also frees
        // its layout space, leaving the confirm button alone.
        _cancelButton.Visibility = showCancelButton ? Visibility.Visible : Visibility.Collapsed;
    }

    private void SetIcon(DialogIcon icon)
    {
        // Each known icon shows the border and pairs a light background with a symbol in a
        // stronger colour. For example, Warning puts a Gold Warning24 symbol on a LightYellow
        // background.
        switch (icon)
        {
            case DialogIcon.Question:
                _iconBorder.Visibility = Visibility.Visible;
                _iconBorder.Background = System.Windows.Media.Brushes.LightBlue;
                _iconSymbol.Symbol = SymbolRegular.QuestionCircle24;
                _iconSymbol.Foreground = System.Windows.Media.Brushes.DodgerBlue;
                break;
            case DialogIcon.Info:
                _iconBorder.Visibility = Visibility.Visible;
                _iconBorder.Background = System.Windows.Media.Brushes.LightBlue;
                _iconSymbol.Symbol = SymbolRegular.Info24;
                _iconSymbol.Foreground = System.Windows.Media.Brushes.DodgerBlue;
                break;
            case DialogIcon.Warning:
                _iconBorder.Visibility = Visibility.Visible;
                _iconBorder.Background = System.Windows.Media.Brushes.LightYellow;
                _iconSymbol.Symbol = SymbolRegular.Warning24;
                _iconSymbol.Foreground = System.Windows.Media.Brushes.Gold;
                break;
            case DialogIcon.Error:
                _iconBorder.Visibility = Visibility.Visible;
                _iconBorder.Background = System.Windows.Media.Brushes.LightPink;
                _iconSymbol.Symbol = SymbolRegular.ErrorCircle24;
                _iconSymbol.Foreground = System.Windows.Media.Brushes.Red;
                break;
            default:
                // Any other value hides the whole icon border instead of showing an empty one.
                _iconBorder.Visibility = Visibility.Collapsed;
                break;
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // On a window opened with ShowDialog, setting DialogResult becomes the value that
        // ShowDialog returns, here false for cancel.
        DialogResult = false;
        Close();
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        // The confirm path mirrors cancel but yields true to the caller.
        DialogResult = true;
        Close();
    }

    /// <summary>
    /// 显示自定义消息对话框
    /// </summary>
    /// <param name="message">仅消息</param>
    /// <returns>用户确认返回true，取消返回false</returns>
    public static bool? ShowDialog(string message)
    {
        // Blocks until the window closes and hands back its DialogResult; the other overloads
        // follow the same pattern.
        var dialog = new CustomDialogWindow(message);
        return dialog.ShowDialog();
    }

    public static bool? ShowDialog(string title, string message)
    {
        var dialog = new CustomDialogWindow(title, message);
        return dialog.ShowDialog();
    }

    public static bool? ShowDialog(string title, string message, DialogIcon icon)
    {
        var dialog = new CustomDialogWindow(title, message, icon);
        return dialog.ShowDialog();
    }

    public static bool? ShowDialog(string title, string message, DialogIcon icon, bool showCancelButton)
    {
        var dialog = new CustomDialogWindow(title, message, icon, showCancelButton);
        return dialog.ShowDialog();
    }
}
