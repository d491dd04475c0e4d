/*
 * Cleanup drawer for the C drive that also shows how much of that drive is in use. The usage text
 * and percentage are read once in the constructor and never refresh. Its click handlers forward to
 * the base class like the other cleanup drawers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using QuaroTia.WPF.Pages;

namespace QuaroTia.WPF.Controls.Drawers;

public partial class DiskCCleanDrawer : CleanToolDrawerBase
{
    public string DriveUsage { get; }
    public string DriveUsagePercent { get; }

    public DiskCCleanDrawer(IEnumerable<SlideCleanItem> items, Action<List<SlideCleanItem>> execute)
    {
        (DriveUsage, DriveUsagePercent) = GetDriveUsage();
        InitializeComponent();
        Configure(items, execute);
    }

    private static (string Usage, string Percent) GetDriveUsage()
    {
        try
        {
            var drive = new DriveInfo("C");
            var used = drive.TotalSize - drive.AvailableFreeSpace;
            // The cast truncates: 180 GB used of 240 GB gives 75%, and 99.9% shows as 99%.
            var percent = (int)(used * 100.0 / drive.TotalSize);
            return (QuaroTia.WPF.Resources.LocalizedStrings.Format("DiskCCleanDrawer_UsedValueValue", FormatSize(used), FormatSize(drive.TotalSize)),
                $"{percent}%");
        }
        catch
        {
            // Any failure reading the drive gives a localized fallback text, with "--" as the
            // percentage.
            return (QuaroTia.WPF.Resources.LocalizedStrings.Get("DiskCCleanDrawer_DiskInformationNotAvailable"), "--");
        }
    }

    /// <summary>
    /// This formatter always uses GB, unlike the base one: 536870912 bytes gives "0.5 GB".
    /// </summary>
    private static string FormatSize(long bytes) => $"{bytes / 1073741824.0:F1} GB";

    private void Close_Click(object sender, RoutedEventArgs e) => CloseDrawer();

    private void SelectAll_Changed(object sender, RoutedEventArgs e)
    {
        SetAllSelected(((System.Windows.Controls.CheckBox)sender).IsChecked == true, _itemsControl);
        UpdateSelection(_selectionSummary, _cleanButton, true);
    }

    private void ItemSelection_Changed(object sender, RoutedEventArgs e) => UpdateSelection(_selectionSummary, _cleanButton, true);

    private void Clean_Click(object sender, RoutedEventArgs e) => ExecuteSelected();
}
