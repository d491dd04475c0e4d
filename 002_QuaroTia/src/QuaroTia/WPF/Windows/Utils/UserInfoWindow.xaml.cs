/*
 * Shows the signed-in user's name, phone and avatar from the shared UserSettings store, and offers
 * logout. Refresh runs on Loaded and reads the store each time the window loads. Logout clears the
 * stored identity and token fields, hands the store to SynchronizeStore, then closes the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using QuaroTia.Lib;
using QuaroTia.WPF.Service;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Image = System.Windows.Controls.Image;

namespace QuaroTia.WPF.Windows.Utils
{
    /// <summary>
    /// 用户信息窗口
    /// 显示用户个人信息，包括头像、用户名、手机号等
    /// </summary>
    public partial class UserInfoWindow : BaseWindow
    {
        private readonly UserSettings _userSettings = IoCContainer.Resolve<UserSettings>();

        public UserInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        private void UserInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// 刷新用户信息显示
        /// </summary>
        private void Refresh()
        {
            var store = _userSettings.Store;

            // The nickname falls back to the localized generic user label when it is null, empty
            // or whitespace. The same value backs the user name label when UserName is blank.
            var displayName = string.IsNullOrWhiteSpace(store.NickName)
                ? WPF.Resources.LocalizedStrings.Get("Common_User")
                : store.NickName;

            _userNameText.Text = displayName;
            _userPhoneText.Text = store.Phone;
            _userNameLabel.Text = string.IsNullOrWhiteSpace(store.UserName) ? displayName : store.UserName;

            // 加载用户头像
            if (!string.IsNullOrWhiteSpace(store.UserHeadImg))
            {
                try
                {
                    // Absolute URIs, such as web addresses, load through a BitmapImage with OnLoad
                    // caching; otherwise the value is tried as a local file path. If it is
                    // neither, the avatar keeps whatever the XAML set.
                    if (Uri.IsWellFormedUriString(store.UserHeadImg, UriKind.Absolute))
                    {
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.UriSource = new Uri(store.UserHeadImg);
                        // Must be set between BeginInit and EndInit. OnLoad keeps the decoded
                        // image in memory instead of reading from the source on demand.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        _userAvatarImage.Source = bitmapImage;
                    }
                    else if (File.Exists(store.UserHeadImg))
                    {
                        _userAvatarImage.Source = new BitmapImage(new Uri(store.UserHeadImg));
                    }
                }
                catch
                {
                    // 加载失败时使用默认头像
                    _userAvatarImage.Source = new BitmapImage(new Uri("/Assets/header.png", UriKind.Relative));
                }
            }
            else
            {
                // 使用默认头像
                _userAvatarImage.Source = new BitmapImage(new Uri("/Assets/header.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 用户卡片鼠标左键按下事件
        /// 允许拖拽窗口
        /// </summary>
        private void UserCard_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is not down, so the state is checked first.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// 退出按钮点击事件
        /// </summary>
        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Every identity field and the token are blanked, and IsLoggedIn is cleared, before
            // SynchronizeStore, so it receives a fully logged-out state.
            var store = _userSettings.Store;
            store.UserId = string.Empty;
            store.Phone = string.Empty;
            store.UserName = string.Empty;
            store.NickName = string.Empty;
            store.UserHeadImg = string.Empty;
            store.Token = string.Empty;
            store.TokenTimeout = string.Empty;
            store.IsLoggedIn = false;
            _userSettings.SynchronizeStore();

            // Disabled before closing so a second click cannot repeat the logout.
            _logoutButton.IsEnabled = false;
            Close();
        }
    }
}
