namespace QuaroTia.Lib.Listeners;

/// <summary>
/// Listener for special keys; the main window only resolves it.
/// </summary>
public class SpecialKeyListener
{
}
