namespace QuaroTia.WPF.Pages;

/// <summary>
/// One row of a CleanPage drawer: a junk group (C: drive, common junk), a large file or an installed program.
/// FilePath holds the large file's path or the program's uninstall command; it is null for junk groups,
/// which CleanPage finds again by Label when cleaning.
/// </summary>
public class SlideCleanItem
{
    public string Label { get; set; } = "";

    public string Description { get; set; } = "";

    public long SizeBytes { get; set; }

    public string Category { get; set; } = "";

    public bool IsChecked { get; set; }

    public string? FilePath { get; set; }

    /// <summary>
    /// The drawers show the item through CheckBox Content="{Binding}": label and size on the first line
    /// (no size when it is unknown), the description below.
    /// </summary>
    public override string ToString()
    {
        var size = SizeBytes <= 0 ? ""
            : SizeBytes >= 1024L * 1024 * 1024 ? $"  {SizeBytes / 1073741824.0:F1} GB"
            : $"  {SizeBytes / 1048576.0:F1} MB";
        return $"{Label}{size}\n{Description}".TrimEnd();
    }
}
