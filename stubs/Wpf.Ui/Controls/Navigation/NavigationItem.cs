// Stand-in for WPF-UI's navigation item: a Wpf.Ui Button (Content, Tag, Icon) naming the page it opens.
namespace Wpf.Ui.Controls.Navigation;

public class NavigationItem : Button
{
    public Type? PageType { get; set; }
}
