// Stand-in for WPF-UI's Wpf.Ui.Controls.Snackbar: a ContentControl shown for Timeout milliseconds, then hidden.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Common;

namespace Wpf.Ui.Controls;

public class Snackbar : ContentControl
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(Snackbar), new PropertyMetadata(null));

    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
        nameof(Message), typeof(string), typeof(Snackbar), new PropertyMetadata(null));

    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(SymbolRegular?), typeof(Snackbar), new PropertyMetadata(null));

    public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
        nameof(Appearance), typeof(ControlAppearance), typeof(Snackbar), new PropertyMetadata(ControlAppearance.Secondary));

    public static readonly DependencyProperty TimeoutProperty = DependencyProperty.Register(
        nameof(Timeout), typeof(int), typeof(Snackbar), new PropertyMetadata(2000));

    // Each Show bumps this, so the delay of an earlier Show does not hide a later one.
    private int _showCount;

    static Snackbar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
    }

    public Snackbar()
    {
        Visibility = Visibility.Collapsed;
    }

    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? Message
    {
        get => (string?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    public SymbolRegular? Icon
    {
        get => (SymbolRegular?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public ControlAppearance Appearance
    {
        get => (ControlAppearance)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }

    /// <summary>How long the snackbar stays visible, in milliseconds.</summary>
    public int Timeout
    {
        get => (int)GetValue(TimeoutProperty);
        set => SetValue(TimeoutProperty, value);
    }

    public void Show() => _ = ShowAsync();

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
