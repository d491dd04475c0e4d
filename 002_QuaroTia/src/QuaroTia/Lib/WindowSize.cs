namespace QuaroTia.Lib;

/// <summary>
/// The main window's normal size, saved on close and restored at start.
/// </summary>
public readonly record struct WindowSize(double Width, double Height);
