// CleanPage imports QuaroTia.WPF.Dialogs and uses no type from it; this declaration lets the import resolve.
namespace QuaroTia.WPF.Dialogs
{
}
