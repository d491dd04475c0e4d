// Stand-in for MaterialDesignThemes' DrawerHost: shows RightDrawerContent at the right, over the content, while IsRightDrawerOpen.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf;

/// <summary>
/// Only the right drawer exists here; the library's DrawerHost also has left, top and bottom
/// drawers.
/// </summary>
public class DrawerHost : ContentControl
{
    public static readonly DependencyProperty RightDrawerContentProperty = DependencyProperty.Register(
        nameof(RightDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null));

    public static readonly DependencyProperty IsRightDrawerOpenProperty = DependencyProperty.Register(
        nameof(IsRightDrawerOpen), typeof(bool), typeof(DrawerHost), new PropertyMetadata(false));

    static DrawerHost()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
    }

    public object? RightDrawerContent
    {
        get => GetValue(RightDrawerContentProperty);
        set => SetValue(RightDrawerContentProperty, value);
    }

    public bool IsRightDrawerOpen
    {
        get => (bool)GetValue(IsRightDrawerOpenProperty);
        set => SetValue(IsRightDrawerOpenProperty, value);
    }
}
