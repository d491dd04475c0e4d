using Newtonsoft.Json.Linq;
using QuaroTia.WPF.Service;

namespace QuaroTia.Tests;

public class ServiceTests
{
    [Fact]
    public async Task SignInSendsCodeAndParsesTheUser()
    {
        // One canned body answers both calls, so each request is checked right after it is made.
        using var server = new LoopbackServer(200, """{"code":"200","msg":"ok","data":{"userId":"7","phone":"13800000000","nickName":"Ann","token":"t1"}}""");
        var service = new LoginService(new HttpRestClient(server.BaseUrl));

        var sent = await service.SendCode("13800000000");
        Assert.Equal("200", sent.code);
        Assert.Equal("GET", server.Method);
        Assert.Equal("/auth/sendCode?phone=13800000000", server.PathAndQuery);

        var login = await service.Login("13800000000", "1234");
        Assert.Equal("POST", server.Method);
        Assert.Equal("/auth/login", server.PathAndQuery);
        var body = JObject.Parse(server.RequestBody!);
        Assert.Equal("13800000000", (string?)body["phone"]);
        Assert.Equal("1234", (string?)body["code"]);
        // Login adds platform "manager" beside phone and code.
        Assert.Equal("manager", (string?)body["platform"]);
        Assert.Equal("200", login.code);
        Assert.Equal("7", login.data!.UserId);
        Assert.Equal("Ann", login.data.NickName);
        Assert.Equal("t1", login.data.Token);
        // userName is absent from the body and comes back empty, not null.
        Assert.Equal(string.Empty, login.data.UserName);
    }

    [Fact]
    public async Task NonOkStatusComesBackAsItsCode()
    {
        using var server = new LoopbackServer(503, "{}");
        var service = new LoginService(new HttpRestClient(server.BaseUrl));

        // A 503 is returned, not thrown, with the status number as code and no data.
        var login = await service.Login("13800000000", "1234");
        var sent = await service.SendCode("13800000000");

        Assert.Equal("503", login.code);
        Assert.Null(login.data);
        Assert.Equal("503", sent.code);
    }

    [Fact]
    public async Task UpdateQueryReadsTheVersion()
    {
        // code is a JSON number here yet must come back as the string "200"; snake_case names map
        // onto the properties.
        using var server = new LoopbackServer(200, """{"code":200,"data":{"version_string":"2.1","url":"https://example.test/setup.exe","upgrade_type":"1","version_info":"Fixes"}}""");
        var service = new InfoService(new HttpRestClient(server.BaseUrl));

        var result = await service.GetVersionAsync();

        Assert.Equal("/info/getUpdates", server.PathAndQuery);
        Assert.Equal("200", result.code);
        Assert.Equal("2.1", result.data!.VersionString);
        Assert.Equal("https://example.test/setup.exe", result.data.Url);
        Assert.Equal("1", result.data.UpgradeType);
        Assert.Equal("Fixes", result.data.VersionInfo);
    }

    [Fact]
    public async Task ModelLookupEscapesTheModel()
    {
        using var server = new LoopbackServer(200, """{"code":"0","data":{"series":"S1","product":"P1"}}""");
        var service = new DriverService(new HttpRestClient(server.BaseUrl));

        var result = await service.getDriveInfo("G 15&x");

        // Space becomes %20 and & becomes %26, so the model stays one query value.
        Assert.Equal("/getmodel?model=G%2015%26x", server.PathAndQuery);
        Assert.Equal("0", result.code);
        Assert.Equal("S1", result.data!.Series);
        Assert.Equal("P1", result.data.Product);
    }
}
