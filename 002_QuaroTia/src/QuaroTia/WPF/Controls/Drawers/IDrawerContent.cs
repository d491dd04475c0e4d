namespace QuaroTia.WPF.Controls.Drawers;

/// <summary>
/// Content shown in MainWindow's side drawer; it asks MainWindow to close the drawer.
/// </summary>
public interface IDrawerContent
{
    event EventHandler? CloseRequested;
}
