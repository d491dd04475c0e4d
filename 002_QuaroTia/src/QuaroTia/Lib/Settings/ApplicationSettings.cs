namespace QuaroTia.Lib.Settings;

/// <summary>
/// The app's own settings in "settings.json": main window size, tray behaviour and the acceleration ball.
/// </summary>
public class ApplicationSettings : AbstractSettings<ApplicationSettings.ApplicationSettingsStore>
{
    public ApplicationSettings() : base("settings.json")
    {
    }

    public class ApplicationSettingsStore
    {
        public WindowSize? WindowSize { get; set; }

        /// <summary>
        /// Closing the main window sends it to the tray while this is on.
        /// </summary>
        public bool MinimizeToTray { get; set; } = true;

        public bool AccelerationBallEnabled { get; set; }

        /// <summary>
        /// The ball's last position; null until it is first moved, then it starts bottom-right.
        /// </summary>
        public double? AccelerationBallLeft { get; set; }

        public double? AccelerationBallTop { get; set; }

        public bool AccelerationBallAutoSnap { get; set; }
    }
}
