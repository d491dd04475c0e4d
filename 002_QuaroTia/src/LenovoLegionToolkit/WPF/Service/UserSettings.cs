/*
 * Persists the logged-in user's identity and token to "user.json" through AbstractSettings. It
 * raises UserLoggedIn whenever OnUserLoggedIn is called.
 */
using System;
using LenovoLegionToolkit.Lib.Settings;

namespace LenovoLegionToolkit.WPF.Service;

public class UserSettings : AbstractSettings<UserSettings.UserSettingsStore>
{
    /// <summary>
    /// Mirrors UserModel's fields plus IsLoggedIn. The string members start empty, so a fresh store
    /// holds no nulls.
    /// </summary>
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

    public UserSettings() : base("user.json")
    {
    }

    public event EventHandler UserLoggedIn;

    public void OnUserLoggedIn()
    {
        UserLoggedIn?.Invoke(this, EventArgs.Empty);
    }
}
