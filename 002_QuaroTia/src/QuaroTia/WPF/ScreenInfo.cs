using System.Windows;

namespace QuaroTia.WPF
{
    /// <summary>
    /// A monitor's work area in device-independent units (1/96 inch), its DPI and whether it is
    /// the primary one.
    /// </summary>
    public readonly record struct ScreenInfo(Rect WorkArea, uint DpiX, uint DpiY, bool IsPrimary);
}
