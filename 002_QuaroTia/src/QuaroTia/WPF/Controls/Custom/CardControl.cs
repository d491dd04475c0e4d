using System.Windows.Controls;

namespace QuaroTia.WPF.Controls.Custom
{
    /// <summary>
    /// A dashboard card around one piece of content.
    /// </summary>
    public class CardControl : ContentControl
    {
    }
}
