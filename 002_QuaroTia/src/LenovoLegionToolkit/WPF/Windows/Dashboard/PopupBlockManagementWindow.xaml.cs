/*
 * Window that shows the popup-block service's running state, its total blocked count and its
 * rules, and lets the user start or stop the service, reset the count and switch rules on or off.
 * Every refresh rebuilds the status text and the rule list from the service. A refresh runs on
 * load, on the refresh button and whenever the service raises BlockCountChanged. Rule toggles flow
 * through PopupRuleViewModel.Enabled to the service by rule name.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using LenovoLegionToolkit.Lib;
using LenovoLegionToolkit.Lib.Services;
using LenovoLegionToolkit.WPF.Resources;

namespace LenovoLegionToolkit.WPF.Windows.Dashboard;

public partial class PopupBlockManagementWindow : BaseWindow
{
    private readonly PopupBlockService _popupBlockService = IoCContainer.Resolve<PopupBlockService>();
    private readonly ObservableCollection<PopupRuleViewModel> _rules = [];

    public PopupBlockManagementWindow()
    {
        InitializeComponent();

        _rulesControl.ItemsSource = _rules;

        _toggleButton.Click += (_, _) => ToggleService();
        _refreshButton.Click += (_, _) => Refresh();
        _resetButton.Click += (_, _) => ResetCount();

        Loaded += (_, _) => Refresh();

        EventHandler onBlockCountChanged = (_, _) =>
        {
            // Invoke runs the refresh on this window's own thread, whichever thread raises the
            // event, so the controls are touched only from there.
            Dispatcher.Invoke(() => Refresh());
        };
        _popupBlockService.BlockCountChanged += onBlockCountChanged;
        // The service outlives the window, so the handler is removed when the window closes.
        Closed += (_, _) => _popupBlockService.BlockCountChanged -= onBlockCountChanged;
    }

    private void Refresh()
    {
        UpdateStatus();
        UpdateRules();
    }

    private void UpdateStatus()
    {
        var isRunning = _popupBlockService.IsRunning;

        _statusBorder.Visibility = System.Windows.Visibility.Visible;
        _statusText.Text = isRunning ? Resource.PopupBlockManage_Running : Resource.PopupBlockManage_Stopped;

        _totalCountText.Text = string.Format(Resource.PopupBlockManage_TotalBlocked, _popupBlockService.TotalBlockedCount);
    }

    private void UpdateRules()
    {
        // Clearing and rebuilding drops the old view models and their PropertyChanged handlers, so
        // each rule has exactly one handler after every refresh.
        _rules.Clear();

        foreach (var rule in _popupBlockService.Rules)
        {
            var vm = new PopupRuleViewModel(rule)
            {
                BlockedCountDisplay = string.Format(Resource.PopupBlockManage_EnabledRule, rule.Name)
            };
            // The handler forwards only changes of Enabled, and the view model raises that only
            // when the value really changes, so setting the same value again never reaches the
            // service.
            vm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(PopupRuleViewModel.Enabled))
                {
                    _popupBlockService.SetRuleEnabled(rule.Name, vm.Enabled);
                }
            };
            _rules.Add(vm);
        }
    }

    private async void ToggleService()
    {
        if (_popupBlockService.IsRunning)
        {
            await _popupBlockService.StopAsync();
        }
        else
        {
            await _popupBlockService.StartAsync();
        }
        // Status is read again only after the start or stop task has finished.
        UpdateStatus();
    }

    private void ResetCount()
    {
        _popupBlockService.ResetCount();
        UpdateStatus();
        UpdateRules();
    }
}

/// <summary>
/// Wraps one PopupRule for binding: Enabled reads and writes the rule object itself, and
/// BlockedCountDisplay is a display string that the window sets.
/// </summary>
public class PopupRuleViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private readonly PopupRule _rule;
    private string _blockedCountDisplay = "";

    public string Name => _rule.Name;

    public string BlockedCountDisplay
    {
        get => _blockedCountDisplay;
        set
        {
            _blockedCountDisplay = value;
            OnPropertyChanged();
        }
    }

    public bool Enabled
    {
        get => _rule.Enabled;
        set
        {
            if (_rule.Enabled != value)
            {
                _rule.Enabled = value;
                OnPropertyChanged();
            }
        }
    }

    public PopupRuleViewModel(PopupRule rule)
    {
        _rule = rule;
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
