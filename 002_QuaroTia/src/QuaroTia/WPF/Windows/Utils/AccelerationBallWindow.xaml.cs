/*
 * Shows physical-memory usage in a small floating window, either as a circular arc with a
 * percentage or, when auto-snap is on, as a narrow thermometer strip docked to the left or right
 * work-area edge. A two-second timer refreshes the reading while no optimization runs, and a
 * five-second one-shot timer collapses the expanded ball back to the edge. A left-button press
 * either drags the window, then snaps and saves it, or counts as a click and runs
 * MemoryOptimizationService.OptimizeAsync behind a spinner, checkmark and animated arc. Position
 * and the auto-snap flag live in ApplicationSettings.Store and are persisted with
 * SynchronizeStore.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using QuaroTia.Lib;
using QuaroTia.Lib.Settings;
using QuaroTia.WPF.Service;
using Microsoft.VisualBasic.Devices;

namespace QuaroTia.WPF.Windows.Utils;

/// <summary>
/// Floating memory acceleration ball that can dock to a screen edge.
/// </summary>
public partial class AccelerationBallWindow : Window
{
    /// <summary>
    /// Resolved during field initialization, before the constructor body, so RestorePosition can
    /// already read the stored position.
    /// </summary>
    private readonly ApplicationSettings _settings = IoCContainer.Resolve<ApplicationSettings>();
    private readonly DispatcherTimer _refreshTimer;
    private readonly DispatcherTimer _hoverCollapseTimer;
    /// <summary>
    /// Set for the whole of OptimizeAsync; it blocks a second run and stops the refresh timer from
    /// overwriting the spinner and arc animation.
    /// </summary>
    private bool _isOptimizing;
    /// <summary>
    /// True while the window is the docked strip (DockedView visible), false while it is the full
    /// ball (BallView visible).
    /// </summary>
    private bool _isDocked;
    /// <summary>
    /// True only while DragMove is running; hover expansion and the timed collapse are skipped
    /// meanwhile.
    /// </summary>
    private bool _isDragging;

    private const double NormalSize = 65;
    private const double DockedWidth = 24;
    private const double DockedHeight = 60;
    /// <summary>
    /// A window whose left or right side is within 48 units of the matching work-area edge is
    /// eligible to dock.
    /// </summary>
    private const double SnapDistance = 48;

    public AccelerationBallWindow()
    {
        InitializeComponent();

        // Placement is also set again in Ball_ContextMenuOpening for whichever element actually
        // opens the menu.
        if (FindResource("BallMenu") is ContextMenu ballMenu)
        {
            ballMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
            ballMenu.CustomPopupPlacementCallback = PlaceBallMenu;
        }

        // Only Left and Top are set here; clamping and snapping wait for Loaded because they read
        // ActualWidth and ActualHeight, which need a completed layout.
        RestorePosition();
        _refreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        _refreshTimer.Tick += (_, _) =>
        {
            if (!_isOptimizing) UpdateMemoryUsage();
        };
        _hoverCollapseTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
        _hoverCollapseTimer.Tick += (_, _) =>
        {
            // Stopped first so each Start gives exactly one collapse attempt.
            _hoverCollapseTimer.Stop();
            if (!_isDragging) TrySnapToEdge();
        };
        Loaded += (_, _) =>
        {
            EnsureOnScreen();
            TrySnapToEdge();
            UpdateMemoryUsage();
            _refreshTimer.Start();
        };
        Closed += (_, _) =>
        {
            _refreshTimer.Stop();
            _hoverCollapseTimer.Stop();
        };
    }

    private void RestorePosition()
    {
        var store = _settings.Store;
        // With nothing stored, the ball sits near the bottom-right: Left = WorkArea.Right - Width
        // - 24, Top = WorkArea.Bottom - Height - 80.
        Left = store.AccelerationBallLeft ?? SystemParameters.WorkArea.Right - Width - DockedWidth;
        Top = store.AccelerationBallTop ?? SystemParameters.WorkArea.Bottom - Height - 80;
    }

    private void EnsureOnScreen()
    {
        var area = SystemParameters.WorkArea;
        // Math.Max keeps the upper bound at least the lower one, since Math.Clamp throws when min
        // exceeds max. Example: work area 0..1920 and width 65 allow Left between 0 and 1855.
        Left = Math.Clamp(Left, area.Left, Math.Max(area.Left, area.Right - ActualWidth));
        Top = Math.Clamp(Top, area.Top, Math.Max(area.Top, area.Bottom - ActualHeight));
    }

    private void SavePosition()
    {
        _settings.Store.AccelerationBallLeft = Left;
        _settings.Store.AccelerationBallTop = Top;
        _settings.SynchronizeStore();
    }

    private async void Ball_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ButtonState != MouseButtonState.Pressed) return;
        _hoverCollapseTimer.Stop();
        _isDragging = true;
        // Restores full size before DragMove so the user drags the ball rather than the strip.
        Undock();

        // The start position is kept to tell a drag from a plain click once DragMove returns.
        var originLeft = Left;
        var originTop = Top;
        try
        {
            DragMove();
        }
        catch (InvalidOperationException)
        {
            // DragMove fails when the left button is no longer pressed.
        }
        finally
        {
            _isDragging = false;
        }

        EnsureOnScreen();
        // Movement under 3 units on both axes counts as a click and triggers optimization instead
        // of snapping.
        if (Math.Abs(Left - originLeft) >= 3 || Math.Abs(Top - originTop) >= 3)
        {
            TrySnapToEdge();
            // Saved after snapping so the docked coordinates are the ones stored.
            SavePosition();
        }
        else
        {
            await OptimizeAsync();
            SavePosition();

            if (_settings.Store.AccelerationBallAutoSnap)
            {
                // Restarted so the ball collapses five seconds after the optimization finishes.
                _hoverCollapseTimer.Stop();
                _hoverCollapseTimer.Start();
            }
        }
    }

    private void DockedView_MouseEnter(object sender, MouseEventArgs e)
    {
        if (_isDragging || !_settings.Store.AccelerationBallAutoSnap) return;
        Undock();
        _hoverCollapseTimer.Stop();
        _hoverCollapseTimer.Start();
    }

    private void Undock()
    {
        if (!_isDocked) return;

        // Keeps the vertical center fixed: a strip at Top 500 with height 60 has center 530, so
        // the 65-unit ball gets Top 497.5.
        var center = Top + ActualHeight / 2;
        Width = NormalSize;
        Height = NormalSize;
        Top = center - NormalSize / 2;
        BallView.Visibility = Visibility.Visible;
        DockedView.Visibility = Visibility.Collapsed;
        _isDocked = false;
        // Re-clamps the position after the size change.
        EnsureOnScreen();
    }

    private bool TrySnapToEdge()
    {
        if (!_settings.Store.AccelerationBallAutoSnap) return false;
        var area = SystemParameters.WorkArea;
        var distanceToLeft = Math.Abs(Left - area.Left);
        // Measured from the window's right side. Example: work-area right 1920, Left 1830, width
        // 65 gives 25, so it snaps right.
        var distanceToRight = Math.Abs(area.Right - (Left + ActualWidth));
        if (distanceToLeft > SnapDistance && distanceToRight > SnapDistance) return false;

        // A tie goes to the left edge.
        var snapLeft = distanceToLeft <= distanceToRight;
        var centerY = Top + ActualHeight / 2;

        // The menu is closed because the ball it belongs to is about to be collapsed.
        if (BallView.ContextMenu is { IsOpen: true } contextMenu)
            contextMenu.IsOpen = false;

        Width = DockedWidth;
        Height = DockedHeight;
        Left = snapLeft ? area.Left : area.Right - DockedWidth;
        // The strip is centered on the old center, then held inside the work area vertically.
        Top = Math.Clamp(centerY - DockedHeight / 2, area.Top, area.Bottom - DockedHeight);
        // The thermometer track lines up with the screen edge the strip sits on.
        ThermometerTrack.HorizontalAlignment = snapLeft
            ? HorizontalAlignment.Left
            : HorizontalAlignment.Right;
        BallView.Visibility = Visibility.Collapsed;
        DockedView.Visibility = Visibility.Visible;
        _isDocked = true;
        return true;
    }

    private async Task OptimizeAsync()
    {
        // A click and the menu item can both call this; the second call returns at once.
        if (_isOptimizing) return;
        _isOptimizing = true;
        StartSpinnerAnimation();

        try
        {
            // Started without awaiting so the checkmark plays while the service works; awaiting
            // both makes the sequence last at least 2.8 s, the length of the spinner's keyframes.
            var spinnerAndCheckAnimation = PlayCheckDuringFinalTurnAsync();
            await MemoryOptimizationService.OptimizeAsync();
            await spinnerAndCheckAnimation;

            // Sequence: read usage, stop the spinner, show the arc at a fixed 80, wait 1.15 s,
            // show the real number, then ease the arc from 80 to it over 1.25 s.
            var percentage = GetMemoryUsagePercentage();
            StopSpinnerAnimation();
            UpdateUsageArc(80);
            await Task.Delay(1150);
            ShowPercentage(percentage);
            await AnimateUsageArcAsync(80, percentage, TimeSpan.FromMilliseconds(1250));
        }
        catch
        {
            // On any failure the normal reading is shown instead; UpdateMemoryUsage catches its
            // own errors.
            StopSpinnerAnimation();
            UpdateMemoryUsage();
        }
        finally
        {
            // Runs on success and failure alike, so the flag is always cleared and the timer
            // refresh resumes.
            StopSpinnerAnimation();
            _isOptimizing = false;
        }
    }

    private async Task PlayCheckDuringFinalTurnAsync()
    {
        // 1200 ms matches the keyframe where the spinner's linear spin ends and its eased final
        // turn begins, so the check draws during that last turn.
        await Task.Delay(1200);
        ShowCompletedCheckmark(TimeSpan.FromMilliseconds(1600));
        await Task.Delay(1600);
    }

    private void StartSpinnerAnimation()
    {
        UsageArc.Visibility = Visibility.Collapsed;
        UsageDisplay.Opacity = 0.72;
        SpinnerArcs.Visibility = Visibility.Visible;

        var animation = new DoubleAnimationUsingKeyFrames { FillBehavior = FillBehavior.HoldEnd };
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // Three full turns (1080 degrees) at constant speed in 1.2 s, then one more turn to 1440
        // degrees easing out by 2.8 s; HoldEnd keeps that angle until StopSpinnerAnimation.
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(1080, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(1200))));
        animation.KeyFrames.Add(new EasingDoubleKeyFrame(1440, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(2800)))
        {
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
        });
        SpinnerRotation.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, animation);
    }

    private void StopSpinnerAnimation()
    {
        // Removing the animation is needed before the local Angle of 0 can take effect.
        SpinnerRotation.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
        SpinnerRotation.Angle = 0;
        SpinnerArcs.Visibility = Visibility.Collapsed;
        UsageArc.Visibility = Visibility.Visible;
        UsageDisplay.Opacity = 1;
    }

    private void UpdateMemoryUsage()
    {
        try
        {
            var percentage = GetMemoryUsagePercentage();
            ShowPercentage(percentage);
            UpdateUsageArc(percentage);
            UpdateThermometer(percentage);
        }
        catch
        {
            // Shown when the usage reading or its display throws.
            UsageText.Text = "--";
            ThermometerScale.ScaleY = 0;
            UpdateUsageArc(0);
        }
    }

    private void UpdateThermometer(int percentage)
    {
        // Example: 75 gives a fill scale of 0.75 and the middle color, since bands switch at 70
        // and 90.
        var fillRatio = Math.Clamp(percentage, 0, 100) / 100d;
        ThermometerScale.ScaleY = fillRatio;
        ThermometerFill.Background = new System.Windows.Media.SolidColorBrush(
            percentage >= 90 ? System.Windows.Media.Color.FromRgb(239, 68, 68) :
            percentage >= 70 ? System.Windows.Media.Color.FromRgb(245, 158, 11) :
            System.Windows.Media.Color.FromRgb(16, 185, 129));
    }

    private static int GetMemoryUsagePercentage()
    {
        var info = new ComputerInfo();
        var total = info.TotalPhysicalMemory;
        var used = total - info.AvailablePhysicalMemory;
        // Example: 16 GiB total with 4 GiB available gives 12 * 100 / 16 = 75; the result is
        // clamped to 0..100.
        return Math.Clamp((int)Math.Round(used * 100.0 / total), 0, 100);
    }

    private void ShowCompletedCheckmark(TimeSpan duration)
    {
        UsageDisplay.Visibility = Visibility.Collapsed;
        CompletionCheck.Visibility = Visibility.Visible;
        // Each stroke is shrunk to zero length at its start point so the check draws from nothing
        // every time.
        CheckStrokeOne.X2 = CheckStrokeOne.X1;
        CheckStrokeOne.Y2 = CheckStrokeOne.Y1;
        CheckStrokeTwo.X2 = CheckStrokeTwo.X1;
        CheckStrokeTwo.Y2 = CheckStrokeTwo.Y1;

        // The first stroke takes 40% of the duration, the second starts at 35% and runs 65%, so
        // they overlap slightly and finish together. With 1600 ms: 640 ms, then 560 ms to 1600 ms.
        var firstStrokeDuration = TimeSpan.FromMilliseconds(duration.TotalMilliseconds * 0.4);
        CheckStrokeOne.BeginAnimation(System.Windows.Shapes.Line.X2Property,
            new DoubleAnimation(26, firstStrokeDuration) { FillBehavior = FillBehavior.HoldEnd });
        CheckStrokeOne.BeginAnimation(System.Windows.Shapes.Line.Y2Property,
            new DoubleAnimation(36, firstStrokeDuration) { FillBehavior = FillBehavior.HoldEnd });

        var secondStrokeDuration = TimeSpan.FromMilliseconds(duration.TotalMilliseconds * 0.65);
        var secondStrokeBegin = TimeSpan.FromMilliseconds(duration.TotalMilliseconds * 0.35);
        var xAnimation = new DoubleAnimation(40, secondStrokeDuration)
        {
            BeginTime = secondStrokeBegin,
            FillBehavior = FillBehavior.HoldEnd,
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
        };
        var yAnimation = new DoubleAnimation(20, secondStrokeDuration)
        {
            BeginTime = secondStrokeBegin,
            FillBehavior = FillBehavior.HoldEnd,
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
        };

        CheckStrokeTwo.BeginAnimation(System.Windows.Shapes.Line.X2Property, xAnimation);
        CheckStrokeTwo.BeginAnimation(System.Windows.Shapes.Line.Y2Property, yAnimation);
    }

    private void ShowPercentage(int percentage)
    {
        // Removing the held animations frees the stroke end points, which ShowCompletedCheckmark
        // resets before the next run.
        CheckStrokeOne.BeginAnimation(System.Windows.Shapes.Line.X2Property, null);
        CheckStrokeOne.BeginAnimation(System.Windows.Shapes.Line.Y2Property, null);
        CheckStrokeTwo.BeginAnimation(System.Windows.Shapes.Line.X2Property, null);
        CheckStrokeTwo.BeginAnimation(System.Windows.Shapes.Line.Y2Property, null);
        CompletionCheck.Visibility = Visibility.Collapsed;
        UsageDisplay.Visibility = Visibility.Visible;
        UsageText.Text = percentage.ToString();
        UsageText.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
        UsageText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(38, 55, 70));
        PercentText.Visibility = Visibility.Visible;
    }

    private async Task AnimateUsageArcAsync(int from, int to, TimeSpan duration)
    {
        // Draws 31 frames (0 to 30), each followed by a delay of one thirtieth of the duration;
        // 1250 ms gives about 41.7 ms per frame.
        var frameDelay = TimeSpan.FromMilliseconds(duration.TotalMilliseconds / 30);
        for (var frame = 0; frame <= 30; frame++)
        {
            var progress = frame / 30d;
            // Cubic ease-out: at progress 0.5 eased is 0.875, so going from 80 to 40 the arc shows
            // 45 at frame 15.
            var eased = 1 - Math.Pow(1 - progress, 3);
            var value = (int)Math.Round(from + (to - from) * eased);
            UpdateUsageArc(value);
            await Task.Delay(frameDelay);
        }
    }

    private void UpdateUsageArc(int percentage)
    {
        const double center = 28.5, radius = 24.5;
        // A floor of 1 degree keeps a visible sliver at 0%, and the 359.9 cap stops start and end
        // meeting at 100%, which would draw no arc. Example: 50% gives 179.95 degrees, a small
        // arc; 60% gives 215.94, a large one.
        var arcLength = Math.Max(1, percentage / 100d * 359.9);
        // In WPF's y-down coordinates 90 degrees is the bottom of the circle, so the arc grows
        // clockwise from there.
        var endAngle = 90 + arcLength;

        Point PointOnCircle(double angle)
        {
            var radians = angle * Math.PI / 180;
            return new Point(
                center + radius * Math.Cos(radians),
                center + radius * Math.Sin(radians));
        }

        var start = PointOnCircle(90);
        var end = PointOnCircle(endAngle);
        var figure = new System.Windows.Media.PathFigure { StartPoint = start, IsClosed = false };
        figure.Segments.Add(new System.Windows.Media.ArcSegment
        {
            Point = end,
            Size = new Size(radius, radius),
            SweepDirection = System.Windows.Media.SweepDirection.Clockwise,
            IsLargeArc = arcLength > 180
        });

        // A new geometry is built for every update, including each animation frame.
        UsageArc.Data = new System.Windows.Media.PathGeometry([figure]);
    }

    /// <summary>
    /// OptimizeAsync's own flag ignores this while an optimization is already running.
    /// </summary>
    private async void OptimizeMenuItem_Click(object sender, RoutedEventArgs e) => await OptimizeAsync();

    private void DeviceStatusMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Navigation happens only when the application's main window is a MainWindow.
        if (Application.Current.MainWindow is MainWindow main)
        {
            main.NavigateToPage("deviceStatus");
        }
    }

    private void CleanMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (Application.Current.MainWindow is MainWindow main)
        {
            main.NavigateToPage("clean");
        }
    }

    private void BallMenu_Opened(object sender, RoutedEventArgs e)
    {
        // Each time the menu opens, the toggle is set from the stored flag; only the first menu
        // item tagged AutoSnap is looked at.
        if (sender is not ContextMenu menu) return;
        var store = _settings.Store;
        foreach (var item in menu.Items.OfType<MenuItem>())
        {
            if ((item.Tag as string) != "AutoSnap") continue;
            if (LogicalTreeHelper.FindLogicalNode(item, "AutoSnapToggle") is System.Windows.Controls.Primitives.ToggleButton toggle)
            {
                toggle.IsChecked = store.AccelerationBallAutoSnap;
            }
            break;
        }
    }

    private void Ball_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        if (sender is not FrameworkElement target
            || target.ContextMenu is not { } contextMenu) return;

        // The target is the element whose menu is opening, the ball or the docked strip, and
        // PlaceBallMenu's offsets are relative to it.
        contextMenu.PlacementTarget = target;
        contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
        contextMenu.CustomPopupPlacementCallback = PlaceBallMenu;
    }

    private System.Windows.Controls.Primitives.CustomPopupPlacement[] PlaceBallMenu(
        Size popupSize, Size targetSize, Point offset)
    {
        var area = SystemParameters.WorkArea;
        // The menu opens above the ball when opening below would cross the work-area bottom.
        var openAboveBall = Top + Height + popupSize.Height > area.Bottom;
        // Only the undocked ball is offset inside the window by BallView's left margin.
        var ballLeft = Left + (_isDocked ? 0 : BallView.Margin.Left);
        var anchorX = ballLeft + targetSize.Width / 2;
        bool snapToLeft = Left - area.Left <= SnapDistance;
        var x = anchorX - popupSize.Width / 2;
        // Near the right edge the menu ends at the anchor, near the left it starts there,
        // otherwise it is centered on it. Example: docked at Left 1896 with target width 24 gives
        // anchor 1908; a 200-wide menu gets x = 1708, and subtracting ballLeft leaves offset -188.
        if (Left + Width >= area.Right - SnapDistance) x = anchorX - popupSize.Width;
        else if (snapToLeft) x = anchorX;
        x = Math.Clamp(x, area.Left, area.Right - popupSize.Width) - ballLeft;

        return
        [
            new System.Windows.Controls.Primitives.CustomPopupPlacement(
                new Point(x, openAboveBall ? -popupSize.Height : targetSize.Height),
                System.Windows.Controls.Primitives.PopupPrimaryAxis.None)
        ];
    }

    private void AutoSnapToggle_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Primitives.ToggleButton toggle)
            return;

        // Turning snapping on docks at once if the window is near an edge; turning it off cancels
        // a pending collapse, restores the ball and saves its position.
        var enabled = toggle.IsChecked == true;
        _settings.Store.AccelerationBallAutoSnap = enabled;
        if (enabled)
        {
            TrySnapToEdge();
        }
        else
        {
            _hoverCollapseTimer.Stop();
            Undock();
            SavePosition();
        }
        _settings.SynchronizeStore();
    }

    private void HideMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The disabled flag is persisted before hiding; the window is hidden, not closed.
        _settings.Store.AccelerationBallEnabled = false;
        _settings.SynchronizeStore();
        Hide();
    }

    private void Startup_OnClick(object sender, RoutedEventArgs e)
    {
        if (Application.Current.MainWindow is MainWindow main)
        {
            main.NavigateToStartupManagement();
        }
    }
}
