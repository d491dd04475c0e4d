/*
 * Finds candidate per-user data folders for one desktop application by probing fixed places under
 * the documents, roaming and local application-data folders. It also hands out two static tables:
 * relative cache subfolder paths, and localized name/description/category triples keyed by folder
 * name. GetQQDataDirectories checks each subfolder of the documents location with
 * IsQQUserDirectory, which looks for marker subfolders or files, then appends three fixed folders
 * if they exist. SafeEnumerateDirectories is the shared listing step and turns access or IO
 * failures into fewer entries. AddIfNew keeps the result free of case-insensitive duplicates while
 * keeping discovery order.
 */
using System.Diagnostics;
using System.IO;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Utils;

/// <summary>
/// QQ路径检测助手类
/// 提供对多种QQ版本和安装方式的检测功能
/// </summary>
public static class QQPathHelper
{
    /// <summary>
    /// 获取所有可能的QQ数据目录路径
    /// 包括传统QQ和NT全新架构下的路径
    /// </summary>
    /// <returns>包含所有可能的QQ数据目录路径列表</returns>
    public static List<string> GetQQDataDirectories()
    {
        List<string> paths = new List<string>();

        // 1. 传统模式 - 在"我的文档/Tencent Files"目录下
        string documentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Tencent Files");
        // When this folder is absent the scan is skipped, so the result is empty unless one of the
        // three later folders exists.
        if (Directory.Exists(documentsPath))
        {
            // 遍历Tencent Files下所有子目录，寻找可能是QQ用户目录的文件夹
            foreach (var dir in SafeEnumerateDirectories(documentsPath))
            {
                // 排除系统目录
                string dirName = Path.GetFileName(dir);
                // Exact, case-sensitive comparison, so a folder spelled with other casing is still
                // checked as a user directory.
                if (dirName == "All Users")
                    continue;

                // 检查是否包含QQ特征文件或目录
                if (IsQQUserDirectory(dir))
                {
                    // AddIfNew ignores a path already present in any casing, so each folder is
                    // listed once.
                    AddIfNew(paths, dir);
                }
            }
        }

        // 2. NTQQ架构 - 传统QQ和NT架构目录
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        // 传统QQ目录
        string qqPath = Path.Combine(appData, "Tencent", "QQ");
        if (Directory.Exists(qqPath))
        {
            // 添加完整路径
            AddIfNew(paths, qqPath);
        }

        // QQNT默认位置（Windows 10/11）
        string qqntPath = Path.Combine(appData, "Tencent", "QQNT");
        if (Directory.Exists(qqntPath))
        {
            AddIfNew(paths, qqntPath);
        }

        // 3. QQ新架构数据目录（针对最新版本的QQ NT）
        string guildDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tencent", "QQGuild");
        if (Directory.Exists(guildDataPath))
        {
            AddIfNew(paths, guildDataPath);
        }

        // 打印所有找到的路径
        Debug.WriteLine("找到以下QQ数据目录:");
        foreach (var dir in paths)
        {
            Debug.WriteLine($"  {dir}");
        }

        // Order is documents-folder user directories in enumeration order, then the roaming "QQ"
        // and "QQNT" folders, then the local "QQGuild" folder.
        return paths;
    }

    /// <summary>
    /// 检查目录是否是QQ用户数据目录
    /// </summary>
    /// <param name="directory">要检查的目录</param>
    /// <returns>是否是QQ用户数据目录</returns>
    private static bool IsQQUserDirectory(string directory)
    {
        try
        {
            if (!Directory.Exists(directory))
                return false;

            // Only subdirectory names are collected, matched case-insensitively; OfType drops null
            // names, and folders whose creation time can't be read never appear.
            var entryNames = SafeEnumerateDirectories(directory)
                .Select(Path.GetFileName)
                .OfType<string>()
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // 检查是否包含典型的QQ用户数据目录结构
            if (entryNames.Contains("nt_qq"))
            {
                // A "nt_qq" subfolder alone is enough to accept the directory.
                return true;
            }

            // Each name counts as a subfolder in entryNames or as a file at that path, so
            // "Msg2.0.db" matches whether it is a file or a folder.
            string[] knownDirectories = { "FileRecv", "Image", "Video", "CustomFace", "Cache", "Msg2.0.db", "nt_data", "nt_db", "nt_temp" };
            if (knownDirectories.Any(name => entryNames.Contains(name) || File.Exists(Path.Combine(directory, name))))
                return true;
        }
        catch
        {
            // 忽略检查过程中的错误
        }

        // Reached when no marker matches or an exception was swallowed, so errors read as "not a
        // user directory".
        return false;
    }

    /// <summary>
    /// 获取QQ数据目录下可能的缓存子目录结构
    /// </summary>
    /// <returns>缓存子目录路径数组</returns>
    public static string[] GetQQCacheSubDirectories()
    {
        // Relative, backslash-separated paths meant to be combined with a data directory; two are
        // nested under nt_qq. A new array is built on every call.
        return new[]
        {
            @"nt_qq\nt_temp",       // 临时目录
            @"nt_qq\nt_data",       // 数据目录
            @"Temp",                // 临时文件
            @"STemp",               // 会话临时目录
            @"Cache",               // 缓存
            @"FileRecv",            // 接收的文件
            @"Image",               // 图片缓存
            @"Video",               // 视频缓存
            @"CustomFace",          // 自定义表情
            @"Misc",                // 其他杂项目
        };
    }

    /// <summary>
    /// 获取所有缓存子目录的显示名称映射
    /// </summary>
    public static Dictionary<string, (string name, string description, string category)> GetCacheItemDisplayNames()
    {
        // Keys are bare final segments: "nt_temp" and "nt_data" match the nested entries of
        // GetQQCacheSubDirectories by last component, the rest match whole. The default comparer
        // is case-sensitive, and LocalizedStrings.Get runs again on every call.
        return new Dictionary<string, (string name, string description, string category)>
        {
            { @"nt_temp", (LocalizedStrings.Get("Common_TemporaryFiles"), LocalizedStrings.Get("QQPathHelper_QQRunsTemporaryFiles"), LocalizedStrings.Get("Common_OtherCaches")) },
            { @"nt_data", (LocalizedStrings.Get("QQPathHelper_DataCache"), LocalizedStrings.Get("QQPathHelper_QQDataCache"), LocalizedStrings.Get("Common_OtherCaches")) },
            { @"Temp", (LocalizedStrings.Get("Common_TemporaryFiles"), LocalizedStrings.Get("QQPathHelper_QQTemporaryFiles"), LocalizedStrings.Get("Common_OtherCaches")) },
            { @"STemp", (LocalizedStrings.Get("QQPathHelper_SessionTemporary"), LocalizedStrings.Get("QQPathHelper_QQSessionTemporaryFiles"), LocalizedStrings.Get("Common_OtherCaches")) },
            { @"Cache", (LocalizedStrings.Get("Common_ApplicationCache"), LocalizedStrings.Get("QQPathHelper_QQApplicationCache"), LocalizedStrings.Get("Common_OtherCaches")) },
            { @"FileRecv", (LocalizedStrings.Get("QQPathHelper_ReceiveFiles"), LocalizedStrings.Get("QQPathHelper_FilesReceivedByQQ"), LocalizedStrings.Get("Common_ChatFile")) },
            { @"Image", (LocalizedStrings.Get("Common_ImageCache"), LocalizedStrings.Get("QQPathHelper_QQChatPictureCache"), LocalizedStrings.Get("Common_ImageCache")) },
            { @"Video", (LocalizedStrings.Get("Common_VideoCache"), LocalizedStrings.Get("QQPathHelper_QQChatVideoCache"), LocalizedStrings.Get("Common_VideoCache")) },
            { @"CustomFace", (LocalizedStrings.Get("QQPathHelper_CustomExpressions"), LocalizedStrings.Get("QQPathHelper_QQCustomEmoticons"), LocalizedStrings.Get("Common_ImageCache")) },
            { @"Misc", (LocalizedStrings.Get("QQPathHelper_MiscellaneousDocuments"), LocalizedStrings.Get("QQPathHelper_QQMiscellaneousCacheFiles"), LocalizedStrings.Get("Common_OtherCaches")) },
        };
    }

    /// <summary>
    /// 安全枚举目录，忽略无法访问的子目录
    /// </summary>
    private static IEnumerable<string> SafeEnumerateDirectories(string rootDir)
    {
        // The list is filled completely before returning, so every error is caught inside this
        // method rather than during the caller's iteration.
        List<string> result = new List<string>();
        try
        {
            if (!Directory.Exists(rootDir))
                return result;

            // If enumeration throws partway, the outer catch leaves the directories gathered so
            // far and they are returned.
            foreach (var dir in Directory.EnumerateDirectories(rootDir))
            {
                // Reading the creation time is only a probe; any failure drops just this entry and
                // the loop moves on.
                try
                {
                    // 尝试访问目录的创建时间以验证权限
                    Directory.GetCreationTime(dir);
                    result.Add(dir);
                }
                catch (UnauthorizedAccessException)
                {
                    // 忽略无访问权限的目录
                }
                catch (IOException)
                {
                    // 忽略其他IO错误
                }
                catch
                {
                    // 忽略所有其他错误
                }
            }
        }
        catch
        {
            // 忽略顶层目录枚举时的错误
        }

        return result;
    }

    private static void AddIfNew(List<string> list, string path)
    {
        // Linear search with case-insensitive comparison over the list built so far.
        if (!list.Contains(path, StringComparer.OrdinalIgnoreCase))
        {
            list.Add(path);
        }
    }
}
