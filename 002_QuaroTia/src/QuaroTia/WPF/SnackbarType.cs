/*
 * SnackbarHelper colours each; Info takes its switch's default branch.
 */
namespace QuaroTia.WPF
{
    public enum SnackbarType
    {
        Info,
        Success,
        Warning,
        Error,
    }
}
