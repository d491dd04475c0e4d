/*
 * Maps the update reply's snake_case JSON fields onto properties through JsonProperty. Each
 * property starts empty, so absent fields read as "".
 */
using Newtonsoft.Json;

namespace LenovoLegionToolkit.WPF.Service
{
    public class VersionModel
    {
        [JsonProperty("url")]
        public string Url { get; set; } = string.Empty;

        [JsonProperty("upgrade_type")]
        public string UpgradeType { get; set; } = string.Empty;

        [JsonProperty("version_string")]
        public string VersionString { get; set; } = string.Empty;

        [JsonProperty("version_info")]
        public string VersionInfo { get; set; } = string.Empty;
    }
}
