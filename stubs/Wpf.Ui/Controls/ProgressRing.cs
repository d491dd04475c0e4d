// Stand-in for WPF-UI's Wpf.Ui.Controls.ProgressRing: a WPF ProgressBar (IsIndeterminate is inherited).
using System.Windows.Controls;

namespace Wpf.Ui.Controls;

public class ProgressRing : ProgressBar
{
}
