// Stand-in for WPF-UI's Wpf.Ui.Controls.ToggleSwitch: a WPF ToggleButton drawn as an on/off switch.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Wpf.Ui.Controls;

public class ToggleSwitch : ToggleButton
{
    static ToggleSwitch()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
    }
}
