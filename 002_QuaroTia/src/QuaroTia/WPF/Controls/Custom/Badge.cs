using System.Windows.Controls;

namespace QuaroTia.WPF.Controls.Custom
{
    /// <summary>
    /// A small clickable indicator in the title bar.
    /// </summary>
    public class Badge : ContentControl
    {
    }
}
