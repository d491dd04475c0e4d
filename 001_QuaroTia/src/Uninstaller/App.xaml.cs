using System.Windows;

namespace QuaroTia.Uninstaller;

public partial class App : Application
{
}
