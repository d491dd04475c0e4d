// Stand-in for WPF-UI's {ui:SymbolIcon X} markup extension: yields the symbol for a Button's Icon.
using System.Windows.Markup;
using Wpf.Ui.Common;

namespace Wpf.Ui.Markup;

[MarkupExtensionReturnType(typeof(SymbolRegular))]
public class SymbolIconExtension : MarkupExtension
{
    public SymbolIconExtension(SymbolRegular symbol)
    {
        Symbol = symbol;
    }

    [ConstructorArgument("symbol")]
    public SymbolRegular Symbol { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider) => Symbol;
}
