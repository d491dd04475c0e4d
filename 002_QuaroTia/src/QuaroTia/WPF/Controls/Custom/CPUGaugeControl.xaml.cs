/*
 * Draws a CPU load gauge as ten ring-segment blocks along a half circle, and lights the leading
 * blocks in a colour that depends on the load. The blocks are built only when the canvas has a
 * positive size, and they are rebuilt on every resize. _gaugeReady keeps Value changes away from
 * the block array until the first build, and the build then replays the current Value. Frequency
 * and Temperature only reformat their own text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Controls.Custom;

public partial class CPUGaugeControl
{
    /// <summary>
    /// The blocks clamp Value to 0–100, but the percentage text and the status use the raw value.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(int), typeof(CPUGaugeControl),
            new PropertyMetadata(0, OnValueChanged));

    public static readonly DependencyProperty FrequencyProperty =
        DependencyProperty.Register(nameof(Frequency), typeof(double), typeof(CPUGaugeControl),
            new PropertyMetadata(0.0, OnFrequencyChanged));

    public static readonly DependencyProperty TemperatureProperty =
        DependencyProperty.Register(nameof(Temperature), typeof(int), typeof(CPUGaugeControl),
            new PropertyMetadata(0, OnTemperatureChanged));

    private const int BlockCount = 10;
    /// <summary>
    /// BuildGauge fills this left to right, so index i is the i-th block to light.
    /// </summary>
    private readonly Path[] _blockPaths = new Path[BlockCount];
    /// <summary>
    /// Stays false until the first build, so UpdateActiveBlocks cannot touch the empty array.
    /// </summary>
    private bool _gaugeReady;

    public CPUGaugeControl()
    {
        InitializeComponent();
        _gaugeCanvas.SizeChanged += OnGaugeCanvasSizeChanged;
    }

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double Frequency
    {
        get => (double)GetValue(FrequencyProperty);
        set => SetValue(FrequencyProperty, value);
    }

    public int Temperature
    {
        get => (int)GetValue(TemperatureProperty);
        set => SetValue(TemperatureProperty, value);
    }

    private void OnGaugeCanvasSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A zero width would give an outer radius of -4, so the build waits for a real size.
        if (e.NewSize is { Width: > 0, Height: > 0 })
            BuildGauge();
    }

    private void BuildGauge()
    {
        // Clearing first stops a resize from stacking a new set of blocks on top of the old ones.
        _gaugeCanvas.Children.Clear();

        var w = _gaugeCanvas.ActualWidth;
        var h = _gaugeCanvas.ActualHeight;
        var cx = w / 2;
        // Example: a 200×120 canvas gives cx 100, cy 114 and outerR 96. innerR is then 80, so each
        // block is a 16 px band.
        var cy = h - 6;
        var outerR = Math.Min(w / 2, h) - 4;
        var innerR = outerR - 16;
        const double arcDegrees = 180.0;

        for (var i = 0; i < BlockCount; i++)
        {
            // Each block spans 18 degrees, from 180 at the left down to 0 at the right. Block 0
            // covers 180–162.
            var startDeg = 180 - i * arcDegrees / BlockCount;
            var endDeg = 180 - (i + 1) * arcDegrees / BlockCount;
            var startA = startDeg * Math.PI / 180.0;
            var endA = endDeg * Math.PI / 180.0;

            // Trims 0.018 rad from each end of the block, which leaves a gap between neighbours.
            var outerGap = 0.018;
            var startGap = startA - outerGap;
            var endGap = endA + outerGap;

            var p = CreateArcPath(cx, cy, outerR, innerR, startGap, endGap);
            p.Fill = new SolidColorBrush(Color.FromRgb(0xD6, 0xDB, 0xE1));
            _gaugeCanvas.Children.Add(p);
            _blockPaths[i] = p;
        }

        // A resize raises no Value change, so the current value is reapplied here. Zero needs
        // nothing because the blocks are created grey.
        _gaugeReady = true;
        var currentValue = Value;
        if (currentValue > 0) UpdateActiveBlocks(currentValue);
    }

    private static Path CreateArcPath(double cx, double cy, double outerR, double innerR, double startAngle,
        double endAngle)
    {
        // Y is subtracted because screen Y grows downward.
        var oStart = new Point(cx + outerR * Math.Cos(startAngle), cy - outerR * Math.Sin(startAngle));
        var oEnd = new Point(cx + outerR * Math.Cos(endAngle), cy - outerR * Math.Sin(endAngle));
        var iEnd = new Point(cx + innerR * Math.Cos(endAngle), cy - innerR * Math.Sin(endAngle));
        var iStart = new Point(cx + innerR * Math.Cos(startAngle), cy - innerR * Math.Sin(startAngle));

        var figure = new PathFigure { StartPoint = oStart, IsFilled = true };
        // The outline is the outer arc, a line inward, then the inner arc back. Each block spans
        // less than 180 degrees, so isLargeArc is false.
        figure.Segments.Add(new ArcSegment(oEnd, new Size(outerR, outerR), 0, false, SweepDirection.Clockwise,
            true));
        figure.Segments.Add(new LineSegment(iEnd, true));
        figure.Segments.Add(new ArcSegment(iStart, new Size(innerR, innerR), 0, false, SweepDirection.Counterclockwise, true));

        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        return new Path { Data = geometry };
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not CPUGaugeControl gauge) return;
        var newValue = (int)e.NewValue;
        gauge.UpdateActiveBlocks(newValue);
        gauge.UpdateStatus(newValue);
        gauge._percentageText.Text = $"{newValue}%";
    }

    private static void OnFrequencyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not CPUGaugeControl gauge) return;
        var freq = (double)e.NewValue;
        gauge._frequencyText.Text = $"{freq:F1} GHz";
    }

    private static void OnTemperatureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not CPUGaugeControl gauge) return;
        var temp = (int)e.NewValue;
        gauge._temperatureText.Text = $"{temp}°C";
    }

    private void UpdateActiveBlocks(int value)
    {
        if (!_gaugeReady) return;

        value = Math.Max(0, Math.Min(100, value));
        var activeBrush = GetActiveBrush(value);
        // Ceiling lights a block for any partial tenth: 45 gives 5 blocks, 1 gives 1, 0 gives none
        // and 100 gives 10.
        var activeCount = (int)Math.Ceiling(value / (double)BlockCount);

        var inactiveBrush = new SolidColorBrush(Color.FromRgb(0xD6, 0xDB, 0xE1));

        for (var i = 0; i < BlockCount; i++)
            _blockPaths[i].Fill = i < activeCount ? activeBrush : inactiveBrush;
    }

    private Brush GetActiveBrush(int value)
    {
        // Green below 50, amber from 50 to 79, red from 80. GetStatusInfo uses the same bands.
        if (value < 50)
            return new SolidColorBrush(Color.FromRgb(0x10, 0xB9, 0x81));
        if (value < 80)
            return new SolidColorBrush(Color.FromRgb(0xF5, 0x9E, 0x0B));
        return new SolidColorBrush(Color.FromRgb(0xEF, 0x44, 0x44));
    }

    private void UpdateStatus(int value)
    {
        var (text, foreground, background) = GetStatusInfo(value);
        _statusText.Text = text;
        _statusText.Foreground = foreground;
        // The badge background changes only when the status text sits directly inside a Border.
        if (_statusText.Parent is Border statusBorder) statusBorder.Background = background;
    }

    private (string text, Brush foreground, Brush background) GetStatusInfo(int value)
    {
        if (value < 50)
            return (Resource.Normal, new SolidColorBrush(Color.FromRgb(5, 150, 105)), new SolidColorBrush(Color.FromRgb(0xD1, 0xFA, 0xEA)));
        if (value < 80)
            return (Resource.Warning, new SolidColorBrush(Color.FromRgb(0xD9, 0x77, 0x06)), new SolidColorBrush(Color.FromRgb(0xFE, 0xF3, 0xC7)));
        return (Resource.Serious, new SolidColorBrush(Color.FromRgb(0xDC, 0x26, 0x26)), new SolidColorBrush(Color.FromRgb(0xFE, 0xE2, 0xE2)));
    }
}
