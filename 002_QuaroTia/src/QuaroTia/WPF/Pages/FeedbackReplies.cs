using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaroTia.WPF.Configuration;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Pages
{
    /// <summary>
    /// Reads the feedback API's replies for FeedbackPage: the URL an upload returns and the rows of
    /// the record list. Uses no WPF type.
    /// </summary>
    public static class FeedbackReplies
    {
        public static string? UploadedUrl(string content)
        {
            var json = ParseJson(content);
            // Servers may wrap results in a "data" envelope or return them directly. Fall back to
            // the root token when there is no "data" key.
            var data = (json as JObject)?["data"] ?? json;
            // The upload response shape varies, so accept either a bare string or the first
            // non-blank of several known keys.
            return data?.Type == JTokenType.String ? data.Value<string>() : FirstString(data, "url", "fileUrl", "fileURL", "link", "path", "src", "fullPath", "fileName");
        }

        public static JArray Rows(string content)
        {
            var json = ParseJson(content);
            var data = (json as JObject)?["data"] ?? json;
            // The list may arrive as "rows", "records", "list" or as a bare array. Any other
            // shape yields an empty list and the empty state, not an error.
            return data as JArray ?? data?["rows"] as JArray ?? data?["records"] as JArray ?? data?["list"] as JArray ?? new JArray();
        }

        public static JToken? ParseJson(string value)
        {
            try
            {
                return JToken.Parse(value);
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        public static string? FirstString(JToken? token, params string[] names)
        {
            if (token == null)
                return null;
            foreach (var name in names)
            {
                var value = token[name]?.Value<string>();
                if (!string.IsNullOrWhiteSpace(value))
                    return value;
            }
            return null;
        }

        public static string MakeAbsoluteUrl(string value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) ? uri.ToString() : new Uri(new Uri(EditionConfig.Current.ApiBaseUrl), value).ToString();
        }
    }

    /// <summary>
    /// One row of the feedback record list, with its texts ready to show and its attachments as
    /// absolute URLs.
    /// </summary>
    public sealed class FeedbackRecord
    {
        public string FeedbackType { get; init; } = LocalizedStrings.Get("FeedbackPage_ProblemFeedback");
        public string Feedback { get; init; } = string.Empty;
        public string DisplayTime { get; init; } = string.Empty;
        public string ContactDisplay { get; init; } = string.Empty;
        public string SnDisplay { get; init; } = string.Empty;
        public List<string> Attachments { get; init; } = new();

        public static FeedbackRecord FromJson(JObject value)
        {
            var contactType = value.Value<string>("contactType");
            var contact = value.Value<string>("contact");
            var snCode = value.Value<string>("snCode");
            return new FeedbackRecord
            {
                FeedbackType = LocalizeFeedbackType(value.Value<string>("feedbackType")),
                Feedback = value.Value<string>("feedback") ?? string.Empty,
                DisplayTime = FormatDate(value.Value<string>("createTime")),
                ContactDisplay = string.IsNullOrWhiteSpace(contactType) || string.IsNullOrWhiteSpace(contact) ? string.Empty : $"{LocalizeContactType(contactType)}：{contact}",
                SnDisplay = string.IsNullOrWhiteSpace(snCode) ? string.Empty : $"SN：{snCode}",
                Attachments = ParseAttachments(value["attachment"])
            };
        }

        /// <summary>
        /// The keys match the Tag values of the XAML radio buttons. Null or empty maps to the
        /// default category, and unknown values are shown as stored.
        /// </summary>
        private static string LocalizeFeedbackType(string? value) =>
            value switch
            {
                "问题反馈" or "" or null => LocalizedStrings.Get("FeedbackPage_ProblemFeedback"),
                "设备状态" => LocalizedStrings.Get("Common_DeviceStatus"),
                "安全防护" => LocalizedStrings.Get("Common_SecurityProtection"),
                "空间清理" => LocalizedStrings.Get("Common_SpaceClearing"),
                "原厂驱动" => LocalizedStrings.Get("FeedbackPage_OriginalDriver"),
                "功能建议" => LocalizedStrings.Get("FeedbackPage_FeatureSuggestions"),
                "其他" => LocalizedStrings.Get("FeedbackPage_Other"),
                _ => value
            };

        /// <summary>
        /// Unknown contact types, including "QQ", are shown as stored.
        /// </summary>
        private static string LocalizeContactType(string value) =>
            value switch
            {
                "微信" => LocalizedStrings.Get("FeedbackPage_WeChat"),
                "手机" => LocalizedStrings.Get("FeedbackPage_CellPhone"),
                "邮箱" => LocalizedStrings.Get("FeedbackPage_Mail"),
                _ => value
            };

        /// <summary>
        /// Attachments may be a JSON array of strings or objects, a string containing a JSON
        /// array, or a plain comma-separated string.
        /// </summary>
        private static List<string> ParseAttachments(JToken? value)
        {
            IEnumerable<string> urls = Array.Empty<string>();
            if (value is JArray array)
                urls = array.Select(item => item.Type == JTokenType.String ? item.Value<string>() : FeedbackReplies.FirstString(item, "url", "fileUrl", "link", "path"))
                    .OfType<string>();
            else if (value?.Type == JTokenType.String)
            {
                var raw = value.Value<string>()?.Trim() ?? string.Empty;
                try
                {
                    urls = JArray.Parse(raw).Select(item => item.Type == JTokenType.String ? item.Value<string>() : FeedbackReplies.FirstString(item, "url", "fileUrl", "link", "path"))
                        .OfType<string>();
                }
                catch (JsonReaderException)
                {
                    // A string that is not a JSON array is treated as a comma list. Blank
                    // entries are removed and the rest are trimmed.
                    urls = raw.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                }
            }
            // The URL is made absolute so it can be loaded and previewed.
            return urls.Where(url => !string.IsNullOrWhiteSpace(url))
                .Select(FeedbackReplies.MakeAbsoluteUrl)
                .ToList();
        }

        private static string FormatDate(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;
            // The date is parsed in the current culture. "2024-03-05 08:07:09" displays as
            // "2024/3/5 08:07:09", and unparseable text is shown as-is.
            return DateTime.TryParse(value, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var date)
                ? date.ToString("yyyy/M/d HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
                : value;
        }
    }
}
