/*
 * Compile-time brand, language and publisher constants for one build variant, with Culture built
 * from Language.
 */
using System.Globalization;

namespace QuaroTia.Build;

public static class BuildVariant
{
    public const string Brand = "dalravia";
    public const string Language = "zh-Hans";
    public const bool IsEnglish = false;
    public const bool IsDomestic = true;
    public const string ProductName = "雷神电脑管家";
    public const string Publisher = "示例软件有限公司";

    /// <summary>
    /// Each access creates a new CultureInfo.
    /// </summary>
    public static CultureInfo Culture => new CultureInfo(Language);
}
