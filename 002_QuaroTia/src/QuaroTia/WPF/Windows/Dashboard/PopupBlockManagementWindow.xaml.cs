/*
 * Shows the popup-block service's state, its total blocked count and its rules, and lets the user
 * start or stop the service, reset the count and switch rules on or off. Refresh rebuilds both the
 * status area and the rule list. It runs on load, when the refresh button is clicked and whenever
 * the service reports a changed block count. Rule toggles pass from each view model's
 * PropertyChanged event to the service's SetRuleEnabled.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Wpf.Ui.Controls;
using QuaroTia.WPF.Controls;
using QuaroTia.Lib.Services;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Windows.Dashboard;

public partial class PopupBlockManagementWindow : BaseWindow
{
    private readonly PopupBlockService _popupBlockService = Lib.IoCContainer.Resolve<PopupBlockService>();
    private readonly ObservableCollection<PopupRuleViewModel> _rules = new();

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
            // The call goes through the Dispatcher so that Refresh updates the controls on the
            // window's thread, whichever thread raised the event.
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
        _statusText.Text = _popupBlockService.IsRunning ? Resource.PopupBlockDrawer_ServiceRunning : Resource.PopupBlockDrawer_ServiceStopped;
        _statusBorder.Visibility = Visibility.Visible;
        _totalCountText.Text = string.Format(Resource.PopupBlockManage_TotalBlocked, _popupBlockService.TotalBlockedCount);
    }

    private void UpdateRules()
    {
        // The list is rebuilt from scratch each time, so every rule gets a new view model with a
        // new handler.
        _rules.Clear();

        foreach (var rule in _popupBlockService.Rules)
        {
            var vm = new PopupRuleViewModel(rule)
            {
                BlockedCountDisplay = string.Format(Resource.PopupBlockManage_EnabledRule, PopupRuleLocalization.GetDisplayName(rule.Name))
            };
            // Only changes to Enabled are passed to the service; changes to BlockedCountDisplay
            // are ignored.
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

        // The code after each await resumes on the window's thread, so the status is read only
        // once the start or stop has finished.
        UpdateStatus();
    }

    private void ResetCount()
    {
        _popupBlockService.ResetCount();
        UpdateStatus();
        UpdateRules();
    }
}
