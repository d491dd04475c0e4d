using QuaroTia.WPF.Utils;

namespace QuaroTia.Tests;

public class PathHelperTests
{
    [Fact]
    public void WeChatAccountFoldersAreFound()
    {
        using var home = new TestHome();
        // The result holds the WeChat Files root itself, not the account folder under it.
        var root = home.MakeFolder("Documents", "WeChat Files");
        home.MakeFolder("Documents", "WeChat Files", "wxid_abc", "FileStorage");
        home.MakeFolder("Documents", "WeChat Files", "wxid_abc", "msg");
        home.MakeFolder("Documents", "Pictures", "holiday");

        var found = WeChatPathHelper.GetWeChatDataDirectories();

        Assert.Contains(root, found);
        Assert.DoesNotContain(found, f => f.Contains("Pictures"));
    }

    [Fact]
    public void QQAccountFoldersAreFound()
    {
        using var home = new TestHome();
        // The result is exactly the account folder: All Users is skipped even with FileRecv, and
        // notes has no FileRecv.
        var account = home.MakeFolder("Documents", "Tencent Files", "123456", "FileRecv");
        home.MakeFolder("Documents", "Tencent Files", "All Users", "FileRecv");
        home.MakeFolder("Documents", "Tencent Files", "notes");

        var found = QQPathHelper.GetQQDataDirectories();

        Assert.Equal([Path.GetDirectoryName(account)!], found);
    }
}
