/*
 * Settings object for the file name user.json, built on AbstractSettings with UserSettingsStore as
 * its stored shape, which mirrors UserModel plus a login flag.
 */
using QuaroTia.Lib.Settings;

namespace QuaroTia.WPF.Service
{
    public class UserSettings : AbstractSettings<UserSettings.UserSettingsStore>
    {
        public UserSettings() : base("user.json")
        {
        }
        public class UserSettingsStore
        {
            public bool IsLoggedIn { get; set; }
            public string UserId { get; set; } = string.Empty;
            public string Phone { get; set; } = string.Empty;
            public string UserName { get; set; } = string.Empty;
            public string NickName { get; set; } = string.Empty;
            public string UserHeadImg { get; set; } = string.Empty;
            public string Token { get; set; } = string.Empty;
            public string TokenTimeout { get; set; } = string.Empty;
        }
        public event EventHandler UserLoggedIn;
        /// <summary>
        /// Raises UserLoggedIn only when called explicitly; with no subscribers it does nothing.
        /// </summary>
        public void OnUserLoggedIn()
        {
            UserLoggedIn?.Invoke(this, EventArgs.Empty);
        }
    }
}
