/*
 * Cleanup drawer that adds nothing to the base class. Its handlers pass close, select-all,
 * per-item checkbox and clean clicks through, and each selection change refreshes the summary with
 * total sizes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using QuaroTia.WPF.Pages;

namespace QuaroTia.WPF.Controls.Drawers;

public partial class LargeFileCleanDrawer : CleanToolDrawerBase
{
    public LargeFileCleanDrawer(IEnumerable<SlideCleanItem> items, Action<List<SlideCleanItem>> execute)
    {
        InitializeComponent();
        Configure(items, execute);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseDrawer();

    private void SelectAll_Changed(object sender, RoutedEventArgs e)
    {
        // Only an explicit true selects everything; null or false clears every item.
        SetAllSelected(((System.Windows.Controls.CheckBox)sender).IsChecked == true, _itemsControl);
        UpdateSelection(_selectionSummary, _cleanButton, true);
    }

    private void ItemSelection_Changed(object sender, RoutedEventArgs e) => UpdateSelection(_selectionSummary, _cleanButton, true);

    private void Clean_Click(object sender, RoutedEventArgs e) => ExecuteSelected();
}
