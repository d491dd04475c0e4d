/*
 * Binds the given startup items straight into its items control and raises CloseRequested from its
 * close button, leaving the actual closing to whatever hosts it.
 */
using System.Windows;
using System.Windows.Controls;
using QuaroTia.WPF.Pages;

namespace QuaroTia.WPF.Controls.Drawers;

/// <summary>
/// Lists the startup programs with a switch each.
/// </summary>
public partial class StartupManagementDrawer : UserControl, IDrawerContent
{
    public event EventHandler? CloseRequested;

    public StartupManagementDrawer(IReadOnlyList<DeviceStatusPage.StartupItem> items)
    {
        InitializeComponent();
        _itemsControl.ItemsSource = items;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);
}
