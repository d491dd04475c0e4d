using Newtonsoft.Json.Linq;
using QuaroTia.WPF.Pages;

namespace QuaroTia.Tests;

public class FeedbackTests
{
    [Fact]
    public void UploadReplyGivesTheFileUrl()
    {
        Assert.Equal("http://h/f/a.png", FeedbackReplies.UploadedUrl("""{"code":200,"msg":"ok","data":{"url":"http://h/f/a.png"}}"""));
        Assert.Equal("http://h/f/b.png", FeedbackReplies.UploadedUrl("\"http://h/f/b.png\""));
        Assert.Null(FeedbackReplies.UploadedUrl("""{"code":200,"msg":"ok"}"""));
    }

    [Fact]
    public void RecordListRowsAreReadWithTheirFields()
    {
        var old = Environment.GetEnvironmentVariable("QUAROTIA_API_URL");
        Environment.SetEnvironmentVariable("QUAROTIA_API_URL", "http://localhost:5080/");
        try
        {
            var rows = FeedbackReplies.Rows("""
                {"code":200,"data":{"rows":[{"feedbackType":"原厂驱动","feedback":"No sound","createTime":"2024-03-05 08:07:09",
                 "contactType":"手机","contact":"13800000000","snCode":"SN1","attachment":"feedback/files/a.png, http://h/b.mp4"}],"total":1}}
                """);

            var record = FeedbackRecord.FromJson((JObject)Assert.Single(rows));
            Assert.Equal("Original drivers", record.FeedbackType);
            Assert.Equal("No sound", record.Feedback);
            Assert.Equal("2024/3/5 08:07:09", record.DisplayTime);
            Assert.Equal("Mobile phone：13800000000", record.ContactDisplay);
            Assert.Equal("SN：SN1", record.SnDisplay);
            Assert.Equal(["http://localhost:5080/feedback/files/a.png", "http://h/b.mp4"], record.Attachments);
        }
        finally
        {
            Environment.SetEnvironmentVariable("QUAROTIA_API_URL", old);
        }
    }

    [Fact]
    public void RowsMayComeAsABareArray()
    {
        Assert.Single(FeedbackReplies.Rows("""{"data":[{"feedback":"a"}]}"""));
        Assert.Single(FeedbackReplies.Rows("""[{"feedback":"a"}]"""));
        Assert.Empty(FeedbackReplies.Rows("""{"data":{"total":0}}"""));
    }

    [Fact]
    public void AttachmentsAsArraysOfStringsOrObjects()
    {
        var record = FeedbackRecord.FromJson(JObject.Parse("""{"feedbackType":"","attachment":["http://h/a.png",{"fileUrl":"http://h/b.png"},{"x":1}]}"""));
        Assert.Equal(["http://h/a.png", "http://h/b.png"], record.Attachments);
        Assert.Equal("Problem feedback", record.FeedbackType);
    }
}
