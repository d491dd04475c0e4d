using QuaroTia.Build;

namespace QuaroTia.WPF.Configuration
{
    /// <summary>
    /// What differs between editions, derived from the build variant.
    /// </summary>
    public class EditionConfig
    {
        private const string DefaultApiBaseUrl = "https://api.vendor.example";

        public static EditionConfig Current { get; } = new();

        public string ProductName => BuildVariant.ProductName;

        public bool IsOverseas => !BuildVariant.IsDomestic;

        public bool IsZenvalio => BuildVariant.Brand == "zenvalio";

        /// <summary>
        /// The backend's base address, without a trailing slash; QUAROTIA_API_URL overrides it.
        /// </summary>
        public string ApiBaseUrl => (Environment.GetEnvironmentVariable("QUAROTIA_API_URL") is { Length: > 0 } url ? url : DefaultApiBaseUrl).TrimEnd('/');

        public string BuildDriverUrl(string? product, string? series, string model)
        {
            var p = Uri.EscapeDataString(product ?? string.Empty);
            var s = Uri.EscapeDataString(series ?? string.Empty);
            var m = Uri.EscapeDataString(model ?? string.Empty);
            return $"https://www.vendor.example/driver?product={p}&series={s}&model={m}";
        }
    }
}
