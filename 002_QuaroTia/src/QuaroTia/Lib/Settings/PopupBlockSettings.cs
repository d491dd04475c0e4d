namespace QuaroTia.Lib.Settings;

/// <summary>
/// The popup blocker's rule switches in "popup_block.json", by rule name; a rule not listed is on.
/// </summary>
public class PopupBlockSettings : AbstractSettings<PopupBlockSettings.PopupBlockSettingsStore>
{
    public PopupBlockSettings() : base("popup_block.json")
    {
    }

    public class PopupBlockSettingsStore
    {
        public Dictionary<string, bool> RuleEnabled { get; set; } = new();
    }
}
