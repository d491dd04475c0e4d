using System.Windows;

namespace QuaroTia.WPF.Windows
{
    /// <summary>
    /// The base of the app's own windows.
    /// </summary>
    public class BaseWindow : Window
    {
    }
}
