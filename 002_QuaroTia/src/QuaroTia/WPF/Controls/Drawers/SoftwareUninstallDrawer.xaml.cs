using System;
using System.Collections.Generic;
using System.Windows;
using QuaroTia.WPF.Pages;

namespace QuaroTia.WPF.Controls.Drawers;

/// <summary>
/// Lists the installed programs; the action button starts the uninstaller of each checked one.
/// The summary counts programs without a size, since many programs report none.
/// </summary>
public partial class SoftwareUninstallDrawer : CleanToolDrawerBase
{
    public SoftwareUninstallDrawer(IEnumerable<SlideCleanItem> items, Action<List<SlideCleanItem>> execute)
    {
        InitializeComponent();
        Configure(items, execute);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseDrawer();

    private void SelectAll_Changed(object sender, RoutedEventArgs e)
    {
        SetAllSelected(((System.Windows.Controls.CheckBox)sender).IsChecked == true, _itemsControl);
        UpdateSelection(_selectionSummary, _cleanButton, showSize: false);
    }

    private void ItemSelection_Changed(object sender, RoutedEventArgs e) => UpdateSelection(_selectionSummary, _cleanButton, showSize: false);

    private void Clean_Click(object sender, RoutedEventArgs e) => ExecuteSelected();
}
