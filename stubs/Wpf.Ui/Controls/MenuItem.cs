// Stand-in for WPF-UI's Wpf.Ui.Controls.MenuItem: a plain WPF MenuItem.
namespace Wpf.Ui.Controls;

public class MenuItem : System.Windows.Controls.MenuItem
{
}
