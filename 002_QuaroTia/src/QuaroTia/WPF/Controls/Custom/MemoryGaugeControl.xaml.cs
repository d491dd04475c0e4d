/*
 * Shows memory load as a two-layer wave whose level rises with Value. Colour and label change at
 * the 70 and 90 percent thresholds. A Value change rebuilds both wave geometries, sets the status
 * and gradient colours, and rewrites the percentage. The constructor paints the zero state itself,
 * because change callbacks do not run while Value stays at its default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Controls.Custom;

public partial class MemoryGaugeControl
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(int), typeof(MemoryGaugeControl),
            new PropertyMetadata(0, OnValueChanged));

    public static readonly DependencyProperty UsedMemoryProperty =
        DependencyProperty.Register(nameof(UsedMemory), typeof(double), typeof(MemoryGaugeControl),
            new PropertyMetadata(0.0, OnUsedMemoryChanged));

    public static readonly DependencyProperty TotalMemoryProperty =
        DependencyProperty.Register(nameof(TotalMemory), typeof(double), typeof(MemoryGaugeControl),
            new PropertyMetadata(0.0, OnTotalMemoryChanged));

    public MemoryGaugeControl()
    {
        InitializeComponent();
        // Value starts at its default of 0, so OnValueChanged stays silent until a different value
        // is set.
        UpdateWaveProgress(0);
        UpdateStatus(0);
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double UsedMemory
    {
        get => (double)GetValue(UsedMemoryProperty);
        set => SetValue(UsedMemoryProperty, value);
    }

    public double TotalMemory
    {
        get => (double)GetValue(TotalMemoryProperty);
        set => SetValue(TotalMemoryProperty, value);
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not MemoryGaugeControl gauge) return;
        var newValue = (int)e.NewValue;
        gauge.UpdateWaveProgress(newValue);
        gauge.UpdateStatus(newValue);
        gauge._percentageText.Text = $"{newValue}%";
    }

    private static void OnUsedMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not MemoryGaugeControl gauge) return;
        var used = (double)e.NewValue;
        gauge._usedMemoryText.Text = $"{used:F1} GB";
    }

    private static void OnTotalMemoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not MemoryGaugeControl gauge) return;
        var total = (double)e.NewValue;
        gauge._totalMemoryText.Text = $"/ {total:F1} GB";
    }

    private void UpdateWaveProgress(int value)
    {
        // The percentage text still shows the unclamped value.
        value = Math.Max(0, Math.Min(100, value));
        const double maxHeight = 180;
        const double minHeight = 40;
        // Maps 0–100 linearly from y 180 (empty) up to y 40 (full): 0 gives 180, 50 gives 110 and
        // 100 gives 40.
        var waveY = maxHeight - value / 100.0 * (maxHeight - minHeight);
        waveY = Math.Max(minHeight, Math.Min(maxHeight, waveY));

        var y = waveY;
        // Crests rise 5 px above the surface and troughs dip 5 px below it. They alternate every
        // 90 px across four quadratic segments, ending at x 360.
        var crestY = waveY - 5;
        const double waveWidth = 90;
        // Invariant numbers, so a culture with a decimal comma cannot break the path syntax.
        var wavePath = string.Create(CultureInfo.InvariantCulture,
                       $"M0,180 L0,{y} Q{waveWidth / 2},{crestY} {waveWidth},{y} " +
                       $"Q{waveWidth * 1.5},{y + 5} {waveWidth * 2},{y} " +
                       $"Q{waveWidth * 2.5},{crestY} {waveWidth * 3},{y} " +
                       $"Q{waveWidth * 3.5},{y + 5} {waveWidth * 4},{y} L{waveWidth * 4},180 L0,180 Z");
        // The outline rises from the bottom-left to the surface, follows the waves, drops back to
        // y 180 and closes, so the fill covers everything below the surface.
        _wavePath.Data = Geometry.Parse(wavePath);

        // The back wave sits 4 px lower and swings by 3 px, so the two layers stay offset. At 50
        // it rests at y 114.
        var y2 = waveY + 4;
        var crestY2 = y2 - 3;
        var wavePath2 = string.Create(CultureInfo.InvariantCulture,
                        $"M0,180 L0,{y2} Q{waveWidth / 2},{crestY2} {waveWidth},{y2} " +
                        $"Q{waveWidth * 1.5},{y2 + 3} {waveWidth * 2},{y2} " +
                        $"Q{waveWidth * 2.5},{crestY2} {waveWidth * 3},{y2} " +
                        $"Q{waveWidth * 3.5},{y2 + 3} {waveWidth * 4},{y2} L{waveWidth * 4},180 L0,180 Z");
        _wavePath2.Data = Geometry.Parse(wavePath2);
    }

    private void UpdateStatus(int value)
    {
        // The text foreground is the same dark colour in every band.
        if (value < 70)
        {
            _statusText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F2937"));
            _statusText.Text = Resource.Normal;
            SetColors("#34D399", "#10B981", "#A7F3D0", "#34D399");
        }
        else if (value < 90)
        {
            _statusText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F2937"));
            _statusText.Text = Resource.Warning;
            SetColors("#FBBF24", "#F59E0B", "#FCD34D", "#FBBF24");
        }
        else
        {
            _statusText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F2937"));
            _statusText.Text = Resource.Serious;
            SetColors("#F87171", "#EF4444", "#FCA5A5", "#F87171");
        }
    }

    private void SetColors(string fillLight, string fillDark, string waveLight, string waveDark)
    {
        // Both layers get the same pair: waveLight on stop 0 and waveDark on stop 1, so each
        // gradient needs at least two stops.
        _waveGradient1.GradientStops[0].Color = (Color)ColorConverter.ConvertFromString(waveLight);
        _waveGradient1.GradientStops[1].Color = (Color)ColorConverter.ConvertFromString(waveDark);

        _waveGradient2.GradientStops[0].Color = (Color)ColorConverter.ConvertFromString(waveLight);
        _waveGradient2.GradientStops[1].Color = (Color)ColorConverter.ConvertFromString(waveDark);
    }
}
