/*
 * Drawer listing popup-blocking rules with a summary and a start/stop control for a background
 * service. Rules and summary are fixed at construction, and the toggle, refresh and reset actions
 * are delegates that the click handlers only invoke. The running flag is the only state that
 * changes: callers push it in through UpdateServiceStatus, and its setter notifies both the flag
 * and the text derived from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using QuaroTia.WPF.Windows.Dashboard;

namespace QuaroTia.WPF.Controls.Drawers;

public partial class PopupBlockDrawer : UserControl, IDrawerContent, INotifyPropertyChanged
{
    private readonly Action _refresh;
    private readonly Action _reset;
    private readonly Func<Task> _toggleService;
    private bool _isServiceRunning;

    public event EventHandler? CloseRequested;
    public event PropertyChangedEventHandler? PropertyChanged;
    public IEnumerable<PopupRuleViewModel> Rules { get; }
    public string Summary { get; }
    public bool IsServiceRunning
    {
        get => _isServiceRunning;
        private set
        {
            // An unchanged value raises no notification. A change also notifies ServiceStatusText,
            // which is computed from this flag.
            if (_isServiceRunning == value) return;
            _isServiceRunning = value;
            OnPropertyChanged(nameof(IsServiceRunning));
            OnPropertyChanged(nameof(ServiceStatusText));
        }
    }
    public string ServiceStatusText => IsServiceRunning
        ? QuaroTia.WPF.Resources.Resource.PopupBlockDrawer_ServiceRunning
        : QuaroTia.WPF.Resources.Resource.PopupBlockDrawer_ServiceStopped;

    public PopupBlockDrawer(IEnumerable<PopupRuleViewModel> rules, string summary, bool isServiceRunning,
        Func<Task> toggleService, Action refresh, Action reset)
    {
        Rules = rules;
        Summary = summary;
        // The backing field is set directly because no binding exists yet that would need a
        // notification.
        _isServiceRunning = isServiceRunning;
        _toggleService = toggleService;
        _refresh = refresh;
        _reset = reset;
        InitializeComponent();
        DataContext = this;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseRequested?.Invoke(this, EventArgs.Empty);
    private void Refresh_Click(object sender, RoutedEventArgs e) => _refresh();
    private void Reset_Click(object sender, RoutedEventArgs e) => _reset();
    private async void ServiceToggle_Click(object sender, RoutedEventArgs e)
    {
        // The toggle does not change IsServiceRunning here. A failure is shown in a message box
        // instead of escaping this async void handler.
        try { await _toggleService(); }
        catch (Exception ex) { MessageBox.Show("Failed to toggle popup block service: " + ex.Message); }
    }

    /// <summary>
    /// 从后台线程更新服务状态。
    /// </summary>
    public void UpdateServiceStatus(bool isRunning)
    {
        // Invoke runs the setter on the UI thread and blocks the calling thread until it finishes.
        Dispatcher.Invoke(() => IsServiceRunning = isRunning);
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
