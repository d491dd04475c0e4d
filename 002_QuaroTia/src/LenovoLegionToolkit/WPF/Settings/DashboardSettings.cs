/*
 * Stores dashboard groups and sensor options in "dashboard.json". Default gives a new store with
 * no groups, sensors shown and a 1-second refresh interval.
 */
using LenovoLegionToolkit.Lib.Settings;

namespace LenovoLegionToolkit.WPF.Settings;

public class DashboardSettings : AbstractSettings<DashboardSettings.DashboardSettingsStore>
{
    public class DashboardSettingsStore
    {
        public DashboardGroup[]? Groups { get; set; } = null;
        public bool ShowSensors { get; set; } = true;
        public int SensorsRefreshIntervalSeconds { get; set; } = 1;
    }

    public DashboardSettings() : base("dashboard.json")
    {
    }

    protected override DashboardSettingsStore Default => new();
}
