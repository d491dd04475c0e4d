using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Utils;

namespace QuaroTia.Tests;

public class CleaningTests
{
    /// <summary>
    /// The QQ and WeChat pages add each found folder into one of four totals by comparing its category
    /// with these strings, so a category outside them would be counted in no total.
    /// </summary>
    [Fact]
    public void CacheFoldersFallIntoTheSummaryCategories()
    {
        var summary = new[] { "Common_ChatFile", "Common_ImageCache", "Common_VideoCache", "Common_OtherCaches" }
            .Select(LocalizedStrings.Get).ToList();

        Assert.All(QQPathHelper.GetCacheItemDisplayNames().Values, item => Assert.Contains(item.category, summary));
        Assert.All(WeChatPathHelper.GetCacheItemDisplayNames().Values, item => Assert.Contains(item.Category, summary));
    }
}
