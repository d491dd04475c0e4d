using QuaroTia.Build;
using QuaroTia.WPF.Resources;

namespace QuaroTia.Tests;

public class LocalizedStringsTests
{
    [Fact]
    public void KeysAreLookedUpInTheResource()
    {
        Assert.Equal("Hint", LocalizedStrings.Get("Common_Hint"));
        Assert.Equal(BuildVariant.ProductName, LocalizedStrings.Get("AppName"));
        // An unknown key comes back as itself, not as an empty string or an exception.
        Assert.Equal("No_Such_Key", LocalizedStrings.Get("No_Such_Key"));
        Assert.Equal("Retry in 5 s", LocalizedStrings.Format("LoginWindow_RetryInValueSeconds", 5));
    }
}
