/*
 * Holds one selectable cleanup entry, with its label, description, directory, category, byte size
 * and checked state, and formats the size for display.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuaroTia.WPF.Controls;

namespace QuaroTia.WPF.Pages;

public class WeChatCleanItem
{
    public string Label { get; set; } = "";
    
    public string Description { get; set; } = "";
    
    public long SizeBytes { get; set; }
    
    public bool IsChecked { get; set; }
    
    public string DirectoryPath { get; set; }
    
    public string Category { get; set; } = "";
    
    public string FormattedSize => FormatSizeStatic(SizeBytes);
    
    /// <summary>
    /// Uses 1024-based units with one decimal. For example, 1572864 bytes gives "1.5 MB", 1023
    /// gives "1023 B", and zero or negative sizes give an empty string.
    /// </summary>
    private static string FormatSizeStatic(long bytes)
    {
        if (bytes <= 0) return "";
        if (bytes >= 1024L * 1024 * 1024)
            return $"{bytes / (1024.0 * 1024 * 1024):F1} GB";
        if (bytes >= 1024L * 1024)
            return $"{bytes / (1024.0 * 1024):F1} MB";
        if (bytes >= 1024)
            return $"{bytes / 1024.0:F1} KB";
        return $"{bytes} B";
    }
}
