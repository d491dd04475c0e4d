/*
 * Holds dashboard options under the file name dashboard.json through AbstractSettings. The default
 * store has no groups, shows sensors and refreshes them every second.
 */
using QuaroTia.Lib.Settings;

namespace QuaroTia.WPF.Settings
{
    public class DashboardSettings : AbstractSettings<DashboardSettings.DashboardSettingsStore>
    {
        public DashboardSettings() : base("dashboard.json")
        {
        }

        /// <summary>
        /// Each read of Default builds a new store, so callers never share or change one default
        /// instance.
        /// </summary>
        protected override DashboardSettingsStore Default => new();

        public class DashboardSettingsStore
        {
            public DashboardGroup[]? Groups { get; set; }

            /// <summary>
            /// 是否显示硬件传感器
            /// </summary>
            public bool ShowSensors { get; set; } = true;

            /// <summary>
            /// 传感器刷新间隔(秒)
            /// </summary>
            public int SensorsRefreshIntervalSeconds { get; set; } = 1;
        }
    }
}
