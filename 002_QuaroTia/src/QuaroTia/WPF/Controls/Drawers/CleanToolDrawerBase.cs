/*
 * Shared base for cleanup drawers that list SlideCleanItem entries with checkboxes, show a
 * selection summary and pass the checked items to a callback. A derived drawer calls Configure
 * after InitializeComponent. SetLoading and ReplaceItems then switch between a loading view and
 * the list through two visibility properties that are always opposite. The derived selection
 * handlers call SetAllSelected and UpdateSelection, and its action button calls ExecuteSelected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using QuaroTia.WPF.Pages;

namespace QuaroTia.WPF.Controls.Drawers;

public abstract class CleanToolDrawerBase : UserControl, IDrawerContent, INotifyPropertyChanged
{
    private Action<List<SlideCleanItem>>? _execute;
    private bool _isLoading;

    public event EventHandler? CloseRequested;
    public event PropertyChangedEventHandler? PropertyChanged;

    public Visibility LoadingVisibility => _isLoading ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ContentVisibility => _isLoading ? Visibility.Collapsed : Visibility.Visible;

    public ObservableCollection<SlideCleanItem> Items { get; } = new();

    protected CleanToolDrawerBase()
    {
        // Drawer 面板宽度为窗口的 2/5
        Width = 460;
        // Once the drawer sits in a window with a nonzero width, the fixed 460 is replaced: a
        // 1200-wide window gives 480.
        Loaded += (_, _) =>
        {
            if (Window.GetWindow(this) is { ActualWidth: > 0 } window)
                Width = window.ActualWidth * 2 / 5;
        };
    }

    protected void Configure(IEnumerable<SlideCleanItem> items, Action<List<SlideCleanItem>> execute)
    {
        _execute = execute;
        // The drawer is its own DataContext, so bindings reach Items and the two visibility
        // properties directly.
        DataContext = this;
        ReplaceItems(items);
    }

    public void SetLoading()
    {
        _isLoading = true;
        OnPropertyChanged(nameof(LoadingVisibility));
        OnPropertyChanged(nameof(ContentVisibility));
    }

    public void ReplaceItems(IEnumerable<SlideCleanItem> items)
    {
        Items.Clear();
        foreach (var item in items)
            Items.Add(item);

        // Filling the list always ends loading, so the next ReplaceItems undoes a SetLoading call.
        _isLoading = false;
        OnPropertyChanged(nameof(LoadingVisibility));
        OnPropertyChanged(nameof(ContentVisibility));
    }

    protected void CloseDrawer() => CloseRequested?.Invoke(this, EventArgs.Empty);

    protected void SetAllSelected(bool selected, ItemsControl itemsControl)
    {
        foreach (var item in Items)
            item.IsChecked = selected;
        // Refresh regenerates the item views so the checkboxes redraw from the changed IsChecked
        // values.
        itemsControl.Items.Refresh();
    }

    protected void UpdateSelection(TextBlock summary, Button actionButton, bool showSize)
    {
        var selected = Items.Where(item => item.IsChecked).ToList();
        var total = selected.Sum(item => item.SizeBytes);
        summary.Text = showSize
            ? QuaroTia.WPF.Resources.LocalizedStrings.Format("CleanToolDrawerBase_ValueItemsValue", selected.Count, FormatSize(total))
            : QuaroTia.WPF.Resources.LocalizedStrings.Format("CleanToolDrawerBase_ValueSoftwareSelected", selected.Count);
        // The action button stays disabled while nothing is checked.
        actionButton.IsEnabled = selected.Count > 0;
    }

    protected void ExecuteSelected()
    {
        var selected = Items.Where(item => item.IsChecked).ToList();
        // Nothing runs when no item is checked or when Configure has not supplied a callback.
        if (selected.Count > 0)
            _execute?.Invoke(selected);
    }

    private static string FormatSize(long bytes)
    {
        // From 1 GiB up the size shows in GB, and below that in MB: 1610612736 bytes gives "1.5
        // GB", and 524288000 gives "500.0 MB".
        if (bytes >= 1024L * 1024 * 1024)
            return $"{bytes / 1073741824.0:F1} GB";
        return $"{bytes / 1048576.0:F1} MB";
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
