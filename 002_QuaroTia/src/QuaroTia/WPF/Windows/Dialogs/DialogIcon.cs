/*
 * Icon choices for dialogs; values run 0 to 3 in declared order.
 */
namespace QuaroTia.WPF.Windows.Dialogs
{
    public enum DialogIcon
    {
        Question,
        Info,
        Warning,
        Error,
    }
}
