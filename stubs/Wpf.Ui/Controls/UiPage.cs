// Stand-in for WPF-UI's Wpf.Ui.Controls.UiPage: a plain WPF Page.
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class UiPage : Page
{
}
