/*
 * Resolves user-facing text from the Resource table for the culture set in Resource.Culture,
 * except that the key AppName is answered from EditionConfig.Current.ProductName. LocalizedStrings
 * serves code and LocExtension serves XAML markup, and both apply the same lookup rules.
 * PopupRuleLocalization turns fixed internal rule names into localized display names through
 * LocalizedStrings.Get. A key missing from the table yields the key text itself, so a misspelt key
 * shows up on screen rather than throwing.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Resources;
using QuaroTia.WPF.Configuration;

namespace QuaroTia.WPF.Resources
{
    // Localization helper class
    public static class LocalizedStrings
    {
        /// <summary>
        /// AppName is checked before the resource table, so any resource entry named AppName is
        /// never consulted. Any other key missing from the table comes back unchanged, e.g.
        /// Get("NoSuchKey") returns "NoSuchKey".
        /// </summary>
        public static string Get(string key)
        {
            // Return product name from EditionConfig
            if (key == "AppName")
            {
                return EditionConfig.Current.ProductName;
            }

            // Try to get the string from the resource for the current resource culture
            var result = Resource.ResourceManager.GetString(key, Resource.Culture);

            // If not found, return the key itself
            return result ?? key;
        }

        // Format string with parameters - useful for localized format strings
        public static string Format(string key, params object[] args)
        {
            // The lookup uses Resource.Culture, but placeholders are formatted with
            // CultureInfo.CurrentCulture, so numbers and dates follow the thread culture even if
            // the two differ. A resolved string with more placeholders than args throws
            // FormatException.
            return string.Format(CultureInfo.CurrentCulture, Get(key), args);
        }
    }

    // XAML markup extension for localized strings - use this in XAML bindings
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class LocExtension : MarkupExtension
    {
        /// <summary>
        /// Set either as a named property in XAML or through the one-argument constructor.
        /// </summary>
        public string Key { get; set; } = string.Empty;

        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Returns a plain string rather than a binding, so the text keeps the culture in effect
        /// when the markup is loaded. The AppName and missing-key rules match LocalizedStrings.Get.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == "AppName")
            {
                return EditionConfig.Current.ProductName;
            }

            return Resource.ResourceManager.GetString(Key, Resource.Culture) ?? Key;
        }
    }

    public static class PopupRuleLocalization
    {
        // Gets the display name for a popup rule by its internal name
        public static string GetDisplayName(string internalName)
        {
            // Matching is exact and ordinal on sixteen internal names, and each maps to one
            // PopupRule_ resource key. Any other name is returned unchanged as its own display
            // text.
            switch (internalName)
            {
                case "360安全卫士弹窗":
                    return LocalizedStrings.Get("PopupRule_360Security");
                case "腾讯电脑管家弹窗":
                    return LocalizedStrings.Get("PopupRule_TencentPCManager");
                case "WPS广告弹窗":
                    return LocalizedStrings.Get("PopupRule_WPSAds");
                case "搜狗输入法弹窗":
                    return LocalizedStrings.Get("PopupRule_SogouInputMethod");
                case "2345软件弹窗":
                    return LocalizedStrings.Get("PopupRule_2345Software");
                case "驱动精灵弹窗":
                    return LocalizedStrings.Get("PopupRule_DriverGenius");
                case "鲁大师弹窗":
                    return LocalizedStrings.Get("PopupRule_MasterLu");
                case "金山毒霸弹窗":
                    return LocalizedStrings.Get("PopupRule_KingsoftAntivirus");
                case "Flash助手弹窗":
                    return LocalizedStrings.Get("PopupRule_FlashAssistant");
                case "迅雷弹窗":
                    return LocalizedStrings.Get("PopupRule_Thunder");
                case "酷狗音乐弹窗":
                    return LocalizedStrings.Get("PopupRule_KugouMusic");
                case "酷我音乐弹窗":
                    return LocalizedStrings.Get("PopupRule_KuwoMusic");
                case "QQ弹窗广告":
                    return LocalizedStrings.Get("PopupRule_QQAds");
                case "爱奇艺弹窗":
                    return LocalizedStrings.Get("PopupRule_IQIYI");
                case "暴风影音弹窗":
                    return LocalizedStrings.Get("PopupRule_StormPlayer");
                case "通用推广弹窗":
                    return LocalizedStrings.Get("PopupRule_GenericPromotion");
                default:
                    return internalName; // Return the internal name if no localization found
            }
        }
    }
}
