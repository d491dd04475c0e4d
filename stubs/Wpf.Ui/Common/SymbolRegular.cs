// Stand-in for WPF-UI's Wpf.Ui.Common.SymbolRegular: only the symbols QuaroTia uses.
namespace Wpf.Ui.Common;

public enum SymbolRegular
{
    ArrowClockwise24,
    ArrowDownload24,
    ArrowLeft24,
    ArrowReset24,
    CheckmarkCircle24,
    Delete24,
    DeveloperBoard24,
    Dismiss24,
    DismissCircle24,
    ErrorCircle24,
    Globe24,
    Heart24,
    History24,
    Info24,
    QuestionCircle24,
    ShieldCheckmark24,
    Warning24,
}
