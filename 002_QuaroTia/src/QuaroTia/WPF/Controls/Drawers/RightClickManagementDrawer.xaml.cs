/*
 * Drawer showing a fixed list of right-click menu entries with a summary text. It binds to itself
 * and only raises CloseRequested or calls the refresh action the caller supplied.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using QuaroTia.WPF.Windows.Dashboard;

namespace QuaroTia.WPF.Controls.Drawers;

public partial class RightClickManagementDrawer : UserControl, IDrawerContent
{
    private readonly Action _refresh;

    public event EventHandler? CloseRequested;
    public IEnumerable<RightClickItem> Items { get; }
    public string Summary { get; }

    public RightClickManagementDrawer(IEnumerable<RightClickItem> items, string summary, Action refresh)
    {
        Items = items;
        Summary = summary;
        _refresh = refresh;
        InitializeComponent();
        DataContext = this;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);
    /// <summary>
    /// Refresh only invokes the callback; Items and Summary on this drawer never change.
    /// </summary>
    private void Refresh_Click(object sender, RoutedEventArgs e) => _refresh();
}
