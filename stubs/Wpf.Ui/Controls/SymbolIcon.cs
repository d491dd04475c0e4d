// Stand-in for WPF-UI's Wpf.Ui.Controls.SymbolIcon: a TextBlock showing a plain Unicode glyph for the symbol.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Common;

namespace Wpf.Ui.Controls;

/// <summary>
/// Unlisted symbols show their name here; WPF-UI draws every symbol from its icon font.
/// </summary>
public class SymbolIcon : TextBlock
{
    public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register(
        nameof(Symbol), typeof(SymbolRegular?), typeof(SymbolIcon),
        new PropertyMetadata(null, (d, e) => ((SymbolIcon)d).Text = Glyph((SymbolRegular?)e.NewValue)));

    public SymbolRegular? Symbol
    {
        get => (SymbolRegular?)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    private static string Glyph(SymbolRegular? symbol) => symbol switch
    {
        null => string.Empty,
        SymbolRegular.ArrowClockwise24 => "↻",
        SymbolRegular.ArrowDownload24 => "⤓",
        SymbolRegular.ArrowLeft24 => "←",
        SymbolRegular.ArrowReset24 => "↺",
        SymbolRegular.CheckmarkCircle24 => "✔",
        SymbolRegular.Delete24 => "🗑",
        SymbolRegular.DeveloperBoard24 => "▦",
        SymbolRegular.Dismiss24 => "✕",
        SymbolRegular.DismissCircle24 => "⊗",
        SymbolRegular.ErrorCircle24 => "❗",
        SymbolRegular.Globe24 => "🌐",
        SymbolRegular.Heart24 => "♥",
        SymbolRegular.History24 => "🕘",
        SymbolRegular.Info24 => "ℹ",
        SymbolRegular.QuestionCircle24 => "❔",
        SymbolRegular.ShieldCheckmark24 => "🛡",
        SymbolRegular.Warning24 => "⚠",
        _ => symbol.Value.ToString(),
    };
}
