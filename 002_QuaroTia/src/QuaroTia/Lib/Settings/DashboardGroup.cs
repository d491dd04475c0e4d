namespace QuaroTia.Lib.Settings;

/// <summary>
/// A group of dashboard cards; DashboardSettings keeps an array of them and nothing reads one.
/// </summary>
public class DashboardGroup
{
}
