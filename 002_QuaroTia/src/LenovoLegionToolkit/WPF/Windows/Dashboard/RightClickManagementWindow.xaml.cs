/*
 * Lists the shell context-menu verbs registered for files, folders, folder backgrounds and drives,
 * under both the machine and the current user, and lets the user switch each one on or off.
 * Refresh reads each verb's subkey into a RightClickItem and sorts the items by source label, then
 * by display name. Switching an item writes or deletes the verb's Extended value, and the item
 * keeps its new state only when that write succeeds.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Win32;

namespace LenovoLegionToolkit.WPF.Windows.Dashboard;

public partial class RightClickManagementWindow : BaseWindow
{
    private readonly ObservableCollection<RightClickItem> _items = [];

    public RightClickManagementWindow()
    {
        InitializeComponent();

        _itemsControl.ItemsSource = _items;

        _refreshButton.Click += (_, _) => Refresh();

        Loaded += (_, _) => Refresh();
    }

    private void Refresh()
    {
        _items.Clear();

        // The machine's and the current user's classes are listed apart. HKEY_CLASSES_ROOT, their
        // merged view, would list each per-user entry a second time.
        var shellPaths = new[]
        {
            (Registry.LocalMachine, @"Software\Classes\*\shell", "右键菜单 - 文件"),
            (Registry.LocalMachine, @"Software\Classes\Directory\shell", "右键菜单 - 文件夹"),
            (Registry.LocalMachine, @"Software\Classes\Directory\Background\shell", "右键菜单 - 桌面背景"),
            (Registry.LocalMachine, @"Software\Classes\Drive\shell", "右键菜单 - 驱动器"),
            (Registry.LocalMachine, @"Software\Classes\Folder\shell", "右键菜单 - 文件夹(扩展)"),
            (Registry.CurrentUser, @"Software\Classes\*\shell", "右键菜单 - 文件(当前用户)"),
            (Registry.CurrentUser, @"Software\Classes\Directory\shell", "右键菜单 - 文件夹(当前用户)"),
            (Registry.CurrentUser, @"Software\Classes\Directory\Background\shell", "右键菜单 - 桌面背景(当前用户)"),
            (Registry.CurrentUser, @"Software\Classes\Drive\shell", "右键菜单 - 驱动器(当前用户)"),
            (Registry.CurrentUser, @"Software\Classes\Folder\shell", "右键菜单 - 文件夹(当前用户,扩展)")
        };

        var items = new List<RightClickItem>();

        // Each source and each verb has its own try block, so an unreadable key, such as one
        // denied by permissions, skips only that source or verb and the rest still load.
        foreach (var (root, subPath, sourceDesc) in shellPaths)
        {
            try
            {
                using var key = root.OpenSubKey(subPath);
                if (key == null) continue;

                foreach (var itemName in key.GetSubKeyNames())
                {
                    try
                    {
                        using var itemKey = key.OpenSubKey(itemName);
                        if (itemKey == null) continue;

                        // The display name falls back in steps: the key name, then the default
                        // value, then MUIVerb, with each later non-empty value winning. A key
                        // "foo" with default "Open Foo" and no MUIVerb shows "Open Foo".
                        var displayName = itemName;
                        var command = "";

                        var desc = itemKey.GetValue("") as string;
                        if (!string.IsNullOrEmpty(desc)) displayName = desc;

                        var muiVerb = itemKey.GetValue("MUIVerb") as string;
                        if (!string.IsNullOrEmpty(muiVerb)) displayName = muiVerb;

                        using var cmdKey = itemKey.OpenSubKey("command");
                        if (cmdKey != null)
                        {
                            var cmd = cmdKey.GetValue("") as string;
                            if (!string.IsNullOrEmpty(cmd)) command = cmd;
                        }

                        // A verb counts as enabled when its key has no Extended value at all; an
                        // Extended value with any content marks it as disabled.
                        var isEnabled = itemKey.GetValue("Extended") == null;

                        var registryPath = $"{root.Name}\\{subPath}\\{itemName}";

                        var item = new RightClickItem
                        {
                            KeyName = itemName,
                            DisplayName = displayName,
                            Command = command,
                            SourceDescription = sourceDesc,
                            RegistryPath = registryPath,
                            RegistryRoot = root,
                            RegistrySubPath = subPath
                        };
                        // LoadEnabledState sets the backing field directly, because the IsEnabled
                        // setter would write to the registry.
                        item.LoadEnabledState(isEnabled);
                        items.Add(item);
                    }
                    catch { }
                }
            }
            catch { }
        }

        // Sorting by source label groups the verbs of each location; a verb present under both the
        // machine and the user appears once for each location.
        foreach (var item in items.OrderBy(i => i.SourceDescription).ThenBy(i => i.DisplayName))
        {
            _items.Add(item);
        }

        UpdateCount();
    }

    private void UpdateCount()
    {
        var total = _items.Count;
        var disabled = _items.Count(i => !i.IsEnabled);
        _countText.Text = $"{total} 项，{disabled} 项已禁用";
    }
}

public class RightClickItem : INotifyPropertyChanged
{
    public string KeyName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string Command { get; set; } = "";
    public string SourceDescription { get; set; } = "";
    public string RegistryPath { get; set; } = "";
    public string RegistrySubPath { get; set; } = "";
    public RegistryKey RegistryRoot { get; set; } = null!;

    private bool _isEnabled;
    /// <summary>
    /// The setter ignores a repeated value, then changes the field and raises PropertyChanged only
    /// when ApplyRegistryChange returns true, so a failed write leaves the item in its old state.
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value) return;
            if (ApplyRegistryChange(value))
            {
                _isEnabled = value;
                OnPropertyChanged();
            }
        }
    }

    internal void LoadEnabledState(bool isEnabled) => _isEnabled = isEnabled;

    /// <summary>
    /// Opens the verb's key writable under the root and subpath it was read from; any failure,
    /// including no write access to a machine key, returns false rather than throwing.
    /// </summary>
    private bool ApplyRegistryChange(bool enable)
    {
        try
        {
            if (RegistryRoot == null) return false;

            using var key = RegistryRoot.OpenSubKey(RegistrySubPath + "\\" + KeyName, writable: true);
            if (key == null) return false;

            if (enable)
            {
                // Passing throwOnMissingValue false makes enabling a key that has no Extended
                // value a no-op rather than an error.
                key.DeleteValue("Extended", throwOnMissingValue: false);
            }
            else
            {
                key.SetValue("Extended", "", RegistryValueKind.String);
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
