// Stand-in for WPF-UI's Wpf.Ui.Common.ControlAppearance: Primary as QuaroTia uses it, Secondary as the plain default.
namespace Wpf.Ui.Common;

public enum ControlAppearance
{
    Secondary,
    Primary,
}
