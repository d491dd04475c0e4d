namespace QuaroTia.WPF.Pages;

/// <summary>
/// One cache folder found by the QQ page, the QQ twin of WeChatCleanItem.
/// </summary>
public class QQCleanItem
{
    public string Label { get; set; } = "";

    public string Description { get; set; } = "";

    public long SizeBytes { get; set; }

    public bool IsChecked { get; set; }

    public string DirectoryPath { get; set; } = "";

    public string Category { get; set; } = "";

    /// <summary>
    /// Computed on each read from SizeBytes; 1,572,864 bytes gives "1.5 MB", zero or less gives "".
    /// </summary>
    public string FormattedSize
    {
        get
        {
            if (SizeBytes <= 0) return "";
            if (SizeBytes >= 1024L * 1024 * 1024)
                return $"{SizeBytes / (1024.0 * 1024 * 1024):F1} GB";
            if (SizeBytes >= 1024L * 1024)
                return $"{SizeBytes / (1024.0 * 1024):F1} MB";
            if (SizeBytes >= 1024)
                return $"{SizeBytes / 1024.0:F1} KB";
            return $"{SizeBytes} B";
        }
    }
}
