// Stand-in for WPF-UI's NavigationStore: lists NavigationItems and opens a new instance of an item's page in its Frame.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Wpf.Ui.Controls.Navigation;

public class NavigationStore : ItemsControl
{
    public static readonly DependencyProperty FrameProperty = DependencyProperty.Register(
        nameof(Frame), typeof(Frame), typeof(NavigationStore), new PropertyMetadata(null));

    public NavigationStore()
    {
        AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((_, e) =>
        {
            if (e.OriginalSource is NavigationItem item)
                Navigate(item);
        }));
    }

    public Frame? Frame
    {
        get => (Frame?)GetValue(FrameProperty);
        set => SetValue(FrameProperty, value);
    }

    /// <summary>Opens the page of the first item whose Tag is <paramref name="pageTag"/>; false if there is none.</summary>
    public bool Navigate(string pageTag)
    {
        var item = Items.OfType<NavigationItem>().FirstOrDefault(i => i.Tag as string == pageTag);
        return item is not null && Navigate(item);
    }

    private bool Navigate(NavigationItem item)
    {
        if (Frame is null || item.PageType is null)
            return false;

        return Frame.Navigate(Activator.CreateInstance(item.PageType));
    }
}
