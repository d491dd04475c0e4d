/*
 * Drives a sign-in dialog that logs a user in with a phone number and a verification code.
 * Requesting a code disables the code button and starts a one-second DispatcherTimer that counts
 * the shared _countdownSeconds field down before re-enabling it. Logging in checks the inputs and
 * the agreement checkbox, calls the login service, copies the returned user fields into the user
 * settings store, synchronizes it, calls OnUserLoggedIn and closes the window. Failures at either
 * step are shown in a snackbar and re-enable the button involved.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using QuaroTia.Lib;
using QuaroTia.Lib.Utils;
using QuaroTia.WPF.Configuration;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Service;
using QuaroTia.WPF.Utils;
using Application = System.Windows.Application;
using Log = QuaroTia.Lib.Utils.Log;

namespace QuaroTia.WPF.Windows.Utils
{
    public partial class LoginWindow : BaseWindow
    {
        private readonly WarrantyChecker _warrantyChecker = IoCContainer.Resolve<WarrantyChecker>();

        /// <summary>
        /// Resolved from the container by field initializers, which run before the constructor
        /// body.
        /// </summary>
        private readonly LoginService _loginService = IoCContainer.Resolve<LoginService>();
        private readonly UserSettings _userSettings = IoCContainer.Resolve<UserSettings>();
        /// <summary>
        /// Recreated by each StartCountdown call, which also resets _countdownSeconds.
        /// </summary>
        private DispatcherTimer _countdownTimer;
        private int _countdownSeconds = 60; // 60秒倒计时

        public LoginWindow()
        {
            InitializeComponent();

            // Overseas editions blank the agreement wording and its separator, but
            // LoginButton_OnClick still requires the agreement checkbox to be ticked.
            if (EditionConfig.Current.IsOverseas)
            {
                _userAgreementText.Text = string.Empty;
                _agreementSeparatorText.Text = string.Empty;
            }
        }

        /// <summary>
        /// 清除手机号按钮点击
        /// </summary>
        private void ClearAccountButton_OnClick(object sender, RoutedEventArgs e)
        {
            AccountTextBox.Clear();
            AccountTextBox.Focus();
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 拖拽窗口
        /// </summary>
        private void LoginCard_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while the
            // button is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// 登录按钮点击
        /// </summary>
        private async void LoginButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Trimming makes whitespace-only input count as empty in the checks below.
            string account = AccountTextBox.Text.Trim();
            string code = CodeTextBox.Text.Trim();

            if (string.IsNullOrEmpty(account))
            {
                await SnackbarHelper.ShowAsync(LocalizedStrings.Get("LoginWindow_PleaseEnterMobilePhoneNumber"), null, SnackbarType.Warning);
                return;
            }

            if (string.IsNullOrEmpty(code))
            {
                await SnackbarHelper.ShowAsync(LocalizedStrings.Get("LoginWindow_PleaseEnterTheVerificationCode"), null, SnackbarType.Warning);
                return;
            }

            // IsChecked is a nullable bool, so both false and null count as not agreed.
            if (AgreementCheckBox.IsChecked != true)
            {
                await SnackbarHelper.ShowAsync(LocalizedStrings.Get("LoginWindow_PleaseReadAndAgreeToTheUserAgreementAndPrivacyPolicyFirst"), null, SnackbarType.Warning);
                return;
            }

            // Disabled while the request is awaited so repeated clicks cannot send duplicate
            // logins; the finally block re-enables it on every path.
            LoginButton.IsEnabled = false;

            try
            {
                var result = await _loginService.Login(account, code);
                // Only the string code "200" counts as success; any other code shows the server's
                // msg.
                if (result.code == "200")
                {
                    var userModel = result.data;
                    var userSettingsStore = _userSettings.Store;
                    userSettingsStore.UserId = userModel.UserId;
                    userSettingsStore.Phone = userModel.Phone;
                    userSettingsStore.UserName = userModel.UserName;
                    userSettingsStore.NickName = userModel.NickName;
                    userSettingsStore.UserHeadImg = userModel.UserHeadImg;
                    userSettingsStore.Token = userModel.Token;
                    userSettingsStore.TokenTimeout = userModel.TokenTimeout;
                    userSettingsStore.IsLoggedIn = true;
                    // All fields are assigned before SynchronizeStore, and OnUserLoggedIn is
                    // called only after that.
                    _userSettings.SynchronizeStore();

                    _userSettings.OnUserLoggedIn();

                    await SnackbarHelper.ShowAsync(LocalizedStrings.Get("LoginWindow_LoginSuccessful"), null, SnackbarType.Success);

                    // 延迟关闭窗口
                    await Task.Delay(10);
                    Close();
                }
                else
                {
                    await SnackbarHelper.ShowAsync(LocalizedStrings.Format("LoginWindow_LoginFailedValue", result.msg), null, SnackbarType.Error);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the service call and from copying the result alike,
                // showing only the exception message.
                await SnackbarHelper.ShowAsync(LocalizedStrings.Format("LoginWindow_LoginExceptionValue", ex.Message), null, SnackbarType.Error);
            }
            finally
            {
                LoginButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// 获取验证码按钮点击
        /// </summary>
        private async void GetCodeButton_OnClick(object sender, RoutedEventArgs e)
        {
            string phone = AccountTextBox.Text.Trim();

            if (string.IsNullOrEmpty(phone))
            {
                await SnackbarHelper.ShowAsync(LocalizedStrings.Get("LoginWindow_PleaseEnterMobilePhoneNumber"), null, SnackbarType.Warning);
                return;
            }

            try
            {
                // Disabled inside the try so each failure path below can re-enable it; on success
                // it stays disabled until the countdown ends.
                GetCodeButton.IsEnabled = false;
                var result = await _loginService.SendCode(phone);
                if (result.code == "200")
                {
                    await SnackbarHelper.ShowAsync(LocalizedStrings.Get("LoginWindow_VerificationCodeHasBeenSentPleaseCheckItCarefully"), null, SnackbarType.Success);
                    // 开始倒计时
                    StartCountdown();
                }
                else
                {
                    GetCodeButton.IsEnabled = true;
                    await SnackbarHelper.ShowAsync(LocalizedStrings.Format("LoginWindow_FailedToSendValue", result.msg), null, SnackbarType.Error);
                }
            }
            catch (Exception ex)
            {
                GetCodeButton.IsEnabled = true;

                // The log entry records the phone number together with the exception.
                Log.Instance.Trace($"发送验证码异常 - 手机号: {phone}", ex);

                await SnackbarHelper.ShowAsync(LocalizedStrings.Format("LoginWindow_SendExceptionValue", ex.Message), null, SnackbarType.Error);
            }
        }

        /// <summary>
        /// 开始倒计时
        /// </summary>
        private void StartCountdown()
        {
            // Reset to 60 on every start, so a fresh send restarts the full wait instead of
            // continuing an earlier count.
            _countdownSeconds = 60;
            GetCodeButton.Content = LocalizedStrings.Format("LoginWindow_RetryInValueSeconds", _countdownSeconds);
            GetCodeButton.IsEnabled = false;

            // The previous timer is stopped before being replaced; otherwise it would keep ticking
            // and the count would drop twice per second.
            _countdownTimer?.Stop();
            _countdownTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _countdownTimer.Tick += CountdownTimer_Tick;
            _countdownTimer.Start();
        }

        /// <summary>
        /// 倒计时定时器
        /// </summary>
        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            // For example, starting from 60, the first tick after one second shows 59; the
            // sixtieth tick reaches 0, stops the timer and restores the original label.
            _countdownSeconds--;

            if (_countdownSeconds <= 0)
            {
                _countdownTimer?.Stop();
                GetCodeButton.Content = LocalizedStrings.Get("LoginWindow_GetVerificationCode");
                GetCodeButton.IsEnabled = true;
            }
            else
            {
                GetCodeButton.Content = LocalizedStrings.Format("LoginWindow_RetryInValueSeconds", _countdownSeconds);
            }
        }

        /// <summary>
        /// 协议链接点击
        /// </summary>
        private void AgreementLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute opens the URL with the system's default handler rather than treating
            // it as an executable path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops the hyperlink from also trying to navigate on its
            // own.
            e.Handled = true;
        }
    }
}
