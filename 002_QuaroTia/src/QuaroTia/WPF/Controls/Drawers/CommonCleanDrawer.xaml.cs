/*
 * Cleanup drawer with no state of its own. Its handlers forward close, select-all, per-item
 * checkbox and clean clicks to the base class, and each selection change rebuilds the summary with
 * sizes shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using QuaroTia.WPF.Pages;

namespace QuaroTia.WPF.Controls.Drawers;

public partial class CommonCleanDrawer : CleanToolDrawerBase
{
    public CommonCleanDrawer(IEnumerable<SlideCleanItem> items, Action<List<SlideCleanItem>> execute)
    {
        InitializeComponent();
        Configure(items, execute);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseDrawer();

    private void SelectAll_Changed(object sender, RoutedEventArgs e)
    {
        // A select-all box in the null (indeterminate) state counts as unchecked.
        SetAllSelected(((System.Windows.Controls.CheckBox)sender).IsChecked == true, _itemsControl);
        UpdateSelection(_selectionSummary, _cleanButton, true);
    }

    private void ItemSelection_Changed(object sender, RoutedEventArgs e) => UpdateSelection(_selectionSummary, _cleanButton, true);

    private void Clean_Click(object sender, RoutedEventArgs e) => ExecuteSelected();
}
