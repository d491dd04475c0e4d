/*
 * Shows a toast with a title and message near the bottom-right of the screen work area, fading in
 * while sliding up, then after a timer it fades out while sliding down and closes. Constructing
 * the window displays it, since the constructor fills the text, positions and shows it, and starts
 * the timer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace QuaroTia.WPF.Windows.Dialogs;

/// <summary>
/// 吐司通知窗口：入场上滑 + 渐显，停留后下滑渐隐退出。
/// </summary>
public partial class ToastNotificationWindow : Window
{
    /// <summary>
    /// durationSeconds counts from construction to the start of the exit animation.
    /// </summary>
    public ToastNotificationWindow(string title, string message, int durationSeconds = 5)
    {
        InitializeComponent();

        _titleText.Text = title;
        _messageText.Text = message;

        // Positioning runs before ShowWithAnimation calls Show, so the window appears directly at
        // its final spot.
        PositionToBottomCenter();
        ShowWithAnimation();

        var autoCloseTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(durationSeconds)
        };
        autoCloseTimer.Tick += (s, e) =>
        {
            // Stopping here makes the tick fire only once.
            autoCloseTimer.Stop();
            CloseWithAnimation();
        };
        autoCloseTimer.Start();
    }

    private void PositionToBottomCenter()
    {
        var workArea = SystemParameters.WorkArea;
        // Adding workArea.Left keeps the 40-unit margin when the work area does not start at 0;
        // e.g. a 1920-wide area at 0 with Width 360 gives Left 1520.
        Left = workArea.Width - Width - 40 + workArea.Left;
        Top = workArea.Height - Height - 40 + workArea.Top;
    }

    private void ShowWithAnimation()
    {
        // Opacity is zeroed before Show so the window does not flash fully visible.
        Opacity = 0;
        Show();

        var opacityAnimation = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        var translateAnimation = new DoubleAnimation(50, 0, TimeSpan.FromMilliseconds(300))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        var translateTransform = new TranslateTransform();
        RenderTransform = translateTransform;
        BeginAnimation(OpacityProperty, opacityAnimation);
        translateTransform.BeginAnimation(TranslateTransform.YProperty, translateAnimation);
    }

    private void CloseWithAnimation()
    {
        var opacityAnimation = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(300))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
        };
        // This reuses the transform set by ShowWithAnimation, and creates one if it was replaced.
        var translateTransform = RenderTransform as TranslateTransform ?? new TranslateTransform();
        RenderTransform = translateTransform;
        var translateAnimation = new DoubleAnimation(0, 50, TimeSpan.FromMilliseconds(300))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
        };

        // Only the opacity animation closes the window; both animations last 300 ms.
        opacityAnimation.Completed += (s, e) => Close();
        BeginAnimation(OpacityProperty, opacityAnimation);
        translateTransform.BeginAnimation(TranslateTransform.YProperty, translateAnimation);
    }
}
