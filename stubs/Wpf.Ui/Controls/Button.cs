// Stand-in for WPF-UI's Wpf.Ui.Controls.Button: a WPF Button with an optional symbol and an accent look.
using System.Windows;
using Wpf.Ui.Common;

namespace Wpf.Ui.Controls;

public class Button : System.Windows.Controls.Button
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(SymbolRegular?), typeof(Button), new PropertyMetadata(null));

    public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
        nameof(Appearance), typeof(ControlAppearance), typeof(Button), new PropertyMetadata(ControlAppearance.Secondary));

    static Button()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(Button), new FrameworkPropertyMetadata(typeof(Button)));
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
}
