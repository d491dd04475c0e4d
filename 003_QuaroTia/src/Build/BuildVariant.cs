/*
 * Compile-time constants that pick this build's brand, language, product name and publisher;
 * Culture builds a new CultureInfo from Language on every read.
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
    public const string Publisher = "青岛雷神科技股份有限公司";

    public static CultureInfo Culture => new CultureInfo(Language);
}
