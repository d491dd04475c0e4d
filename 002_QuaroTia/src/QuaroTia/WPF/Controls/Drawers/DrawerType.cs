/*
 * Four drawer kinds, numbered 0 to 3 in declared order.
 */
namespace QuaroTia.WPF.Controls.Drawers;

public enum DrawerType
{
    HardwareInfo,
    PopupBlock,
    RightClickManagement,
    StartupManagement,
}
