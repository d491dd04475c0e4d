/*
 * Lists the shell context-menu verbs registered for files, folders, folder backgrounds, drives and
 * the Folder class, under both the machine's and the current user's classes, and shows how many
 * are marked disabled. Refresh reads each location into RightClickItem objects, sorts them by
 * source and then by name, and fills the bound collection. Each item treats the presence of an
 * "Extended" value as disabled. Setting IsEnabled writes or deletes that value in the registry,
 * and the item updates its own state only when the write succeeded.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Wpf.Ui.Controls;
using Microsoft.Win32;
using QuaroTia.WPF.Controls;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Windows.Dashboard;

public partial class RightClickManagementWindow : BaseWindow
{
    private readonly ObservableCollection<RightClickItem> _items = new();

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

        // 注册表右键菜单位置
        var registryPaths = new[]
        {
            (Registry.LocalMachine, @"Software\Classes\*\shell", LocalizedStrings.Get("Common_RightClickMenuFile")),
            (Registry.LocalMachine, @"Software\Classes\Directory\shell", LocalizedStrings.Get("Common_RightClickMenuFolder")),
            (Registry.LocalMachine, @"Software\Classes\Directory\Background\shell", LocalizedStrings.Get("Common_RightClickMenuDesktopBackground")),
            (Registry.LocalMachine, @"Software\Classes\Drive\shell", LocalizedStrings.Get("Common_RightClickMenuDrive")),
            (Registry.LocalMachine, @"Software\Classes\Folder\shell", LocalizedStrings.Get("Common_RightClickMenuFolderExtension")),

            (Registry.CurrentUser, @"Software\Classes\*\shell", LocalizedStrings.Get("Common_RightClickMenuFileCurrentUser")),
            (Registry.CurrentUser, @"Software\Classes\Directory\shell", LocalizedStrings.Get("Common_RightClickMenuFolderCurrentUser")),
            (Registry.CurrentUser, @"Software\Classes\Directory\Background\shell", LocalizedStrings.Get("Common_RightClickMenuDesktopBackgroundCurrentUser")),
            (Registry.CurrentUser, @"Software\Classes\Drive\shell", LocalizedStrings.Get("Common_RightClickMenuDriveCurrentUser")),
            (Registry.CurrentUser, @"Software\Classes\Folder\shell", LocalizedStrings.Get("Common_RightClickMenuFolderCurrentUserExtension"))
        };

        var allItems = new List<RightClickItem>();

        foreach (var (root, subPath, source) in registryPaths)
        {
            try
            {
                // This is a read-only open, and a missing location returns null and is skipped.
                // The machine's and the user's classes are read apart; ClassesRoot, their merged
                // view, would list each per-user entry a second time.
                using var key = root.OpenSubKey(subPath);
                if (key == null) continue;

                // Each subkey of a shell key is one menu verb; an error on one verb is swallowed
                // so that the remaining verbs still load.
                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    try
                    {
                        using var subKey = key.OpenSubKey(subKeyName);
                        if (subKey == null) continue;

                        // The key name is the fallback label. The default value overrides it, and
                        // MUIVerb overrides both when present. For example, a verb key "open" with
                        // the default value "Open with X" and no MUIVerb is shown as "Open with
                        // X".
                        string displayName = subKeyName;
                        string command = "";

                        // 读取命令
                        using var commandKey = subKey.OpenSubKey("command");
                        if (commandKey != null)
                        {
                            // GetValue("") reads the key's default value; a missing or non-string
                            // value gives null and leaves the command empty.
                            var cmdValue = commandKey.GetValue("") as string;
                            if (!string.IsNullOrEmpty(cmdValue))
                            {
                                command = cmdValue;
                            }
                        }

                        // 读取显示名
                        var menuText = subKey.GetValue("") as string;
                        if (!string.IsNullOrEmpty(menuText))
                        {
                            displayName = menuText;
                        }

                        var muiVerb = subKey.GetValue("MUIVerb") as string;
                        if (!string.IsNullOrEmpty(muiVerb))
                        {
                            displayName = muiVerb;
                        }

                        // 检测是否为扩展菜单项（有 Extended 键表示是扩展菜单项）
                        var hasExtended = subKey.GetValue("Extended") != null;

                        // The state is loaded without the setter, so loading writes nothing.
                        var item = new RightClickItem
                        {
                            KeyName = subKeyName,
                            DisplayName = displayName,
                            Command = command,
                            SourceDescription = source,
                            RegistryPath = $@"{root.Name}\{subPath}\{subKeyName}",
                            RegistryRoot = root,
                            RegistrySubPath = subPath
                        };
                        // A verb that carries an Extended value is listed as disabled, and one
                        // without it is listed as enabled.
                        item.LoadEnabledState(!hasExtended);
                        allItems.Add(item);
                    }
                    catch
                    {
                        // 忽略无法读取的子项
                    }
                }
            }
            catch
            {
                // 忽略无法访问的注册表路径
            }
        }

        // 按来源和名称排序
        foreach (var item in allItems.OrderBy(i => i.SourceDescription).ThenBy(i => i.DisplayName))
        {
            _items.Add(item);
        }

        UpdateCount();
    }

    private void UpdateCount()
    {
        var total = _items.Count;
        // An item counts as disabled when IsEnabled is false, either because it had an Extended
        // value when loaded or because it was switched off afterwards.
        var disabled = _items.Count(i => !i.IsEnabled);
        // The total is the first format argument and the disabled count the second; for example,
        // 12 items with 3 marked Extended give 12 and 3.
        _countText.Text = LocalizedStrings.Format("RightClickManagementWindow_ValueItemsValue2ItemsAreDisabled", new object[] { total, disabled });
    }
}

/// <summary>
/// One context-menu verb as read from the registry. RegistryRoot, RegistrySubPath and KeyName
/// together locate its key again, so that IsEnabled can write to it.
/// </summary>
public class RightClickItem : INotifyPropertyChanged
{
    public string KeyName { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string Command { get; set; } = "";
    public string SourceDescription { get; set; } = "";
    public string RegistryPath { get; set; } = "";
    public string RegistrySubPath { get; set; } = "";

    public RegistryKey? RegistryRoot { get; set; }

    private bool _isEnabled;

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // Setting the current value does nothing, so repeating a value causes no registry
            // write.
            if (_isEnabled == value) return;

            // The field and the notification change only when the registry write succeeded;
            // otherwise the property keeps its old value and raises nothing.
            if (ApplyRegistryChange(value))
            {
                _isEnabled = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Refresh uses this to set the initial state; it raises no PropertyChanged event.
    /// </summary>
    internal void LoadEnabledState(bool isEnabled) => _isEnabled = isEnabled;

    private bool ApplyRegistryChange(bool enable)
    {
        try
        {
            if (RegistryRoot == null) return false;

            // The key is opened for writing. A missing root, a null key or any exception, such as
            // lacking the rights to write under LocalMachine, all return false.
            using var key = RegistryRoot.OpenSubKey(RegistrySubPath + "\\" + KeyName, true);
            if (key == null) return false;

            if (enable)
            {
                // 启用：删除 Extended 键
                key.DeleteValue("Extended", false);
            }
            else
            {
                // 禁用：写入 Extended 键（空字符串）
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
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
