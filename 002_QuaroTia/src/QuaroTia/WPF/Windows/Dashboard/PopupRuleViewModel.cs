/*
 * Wraps a PopupRule for binding. It exposes the rule's localized name, a display string that the
 * owner sets, and an Enabled flag that writes straight through to the rule and raises
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuaroTia.Lib.Services;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Windows.Dashboard;

/// <summary>
/// 弹窗规则视图模型，用于 WPF 视图绑定
/// </summary>
public class PopupRuleViewModel : INotifyPropertyChanged
{
    private readonly PopupRule _rule;

    public PopupRuleViewModel(PopupRule rule)
    {
        _rule = rule;
    }

    public string Name => PopupRuleLocalization.GetDisplayName(_rule.Name);

    private string _blockedCountDisplay = "";
    public string BlockedCountDisplay
    {
        get => _blockedCountDisplay;
        set { _blockedCountDisplay = value; OnPropertyChanged(); }
    }

    public bool Enabled
    {
        get => _rule.Enabled;
        set
        {
            // PropertyChanged is raised only on a real change, so the window's handler does not
            // call SetRuleEnabled when a binding writes back the same value.
            if (_rule.Enabled != value)
            {
                _rule.Enabled = value;
                OnPropertyChanged();
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
