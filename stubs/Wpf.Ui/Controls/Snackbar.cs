// Stand-in for WPF-UI's Wpf.Ui.Controls.Snackbar: a ContentControl shown for Timeout milliseconds, then hidden.
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class Snackbar : ContentControl
{
    public static readonly DependencyProperty TimeoutProperty = DependencyProperty.Register(
        nameof(Timeout), typeof(int), typeof(Snackbar), new PropertyMetadata(2000));

    // Each ShowAsync bumps this, so the delay of an earlier call does not hide a later one.
    private int _showCount;

    static Snackbar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
    }

    public Snackbar()
    {
        Visibility = Visibility.Collapsed;
    }

    /// <summary>How long the snackbar stays visible, in milliseconds.</summary>
    public int Timeout
    {
        get => (int)GetValue(TimeoutProperty);
        set => SetValue(TimeoutProperty, value);
    }

    public async Task ShowAsync()
    {
        var show = ++_showCount;
        Visibility = Visibility.Visible;
        await Task.Delay(Timeout);
        if (show == _showCount)
            Hide();
    }

    public void Hide() => Visibility = Visibility.Collapsed;
}
