namespace QuaroTia.WPF.Pages;

/// <summary>
/// One cache folder found by the QQ page: the same row as the WeChat page's.
/// </summary>
public class QQCleanItem : WeChatCleanItem
{
}
