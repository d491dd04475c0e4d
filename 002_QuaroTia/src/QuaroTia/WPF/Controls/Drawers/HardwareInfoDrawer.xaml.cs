/*
 * Drawer showing hardware information from a view model resolved out of the IoC container. Its
 * only logic of its own raises CloseRequested when the close button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using QuaroTia.Lib;
using QuaroTia.WPF.ViewModels;

namespace QuaroTia.WPF.Controls.Drawers;

public partial class HardwareInfoDrawer : UserControl, IDrawerContent
{
    public event EventHandler? CloseRequested;

    public HardwareInfoDrawer()
    {
        InitializeComponent();
        DataContext = IoCContainer.Resolve<HardwareInfoViewModel>();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);
}
