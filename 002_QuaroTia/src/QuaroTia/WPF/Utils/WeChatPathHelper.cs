/*
 * Finds folders on a Windows machine that look like WeChat data roots, and supplies fixed lists of
 * cache subfolders and their localized labels. GetWeChatDataDirectories collects candidates in a
 * fixed order: two registry values, uninstall entries, per-account config.ini and xwechat ini
 * files, the Documents folders, then running WeChat processes. Most candidates must pass
 * HasWeChatStructure, and AddIfNew drops case-insensitive repeats, keeping the first spelling.
 * Every folder scan goes through SafeEnumerateDirectories, which swallows access errors so that
 * one unreadable folder does not end the search.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using QuaroTia.WPF.Resources;
namespace QuaroTia.WPF.Utils
{
    /// <summary>
    /// 微信路径辅助类
    /// </summary>
    public static class WeChatPathHelper
    {
        /// <summary>
        /// 获取微信数据目录（支持多个版本的微信）
        /// </summary>
        /// <returns>微信数据目录列表</returns>
        public static List<string> GetWeChatDataDirectories()
        {
            // The list keeps the order of the sources below, so earlier sources come first. When
            // nothing is found the caller gets an empty list, not null.
            var result = new List<string>();

            // 优先级1: 从注册表读取 (最准确)
            string regPath = ReadRegistryValue(RegistryHive.CurrentUser,
                @"Software\Tencent\WeChat\General",
                "FileSavePath");

            // An empty or missing registry value skips this whole branch. ReadRegistryValue
            // returns null for a missing key, a non-string value or an error.
            if (!string.IsNullOrEmpty(regPath))
            {
                // 注册表通常指向具体的用户数据根目录 (比如 .../WeChat Files)
                // 如果不存在，尝试向上找一级
                if (Directory.Exists(regPath))
                {
                    // 验证它是不是真的像 WeChat 目录（或者是具体某个账号下）
                    if (HasWeChatStructure(regPath))
                    {
                        // A plain Add is enough here because nothing has been added to the list
                        // yet.
                        result.Add(regPath);
                    }
                    else
                    {
                        // 如果指向了具体账号或其他目录，尝试向上取一级如果是 WeChat Files
                        string parentPath = Directory.GetParent(regPath)?.FullName;
                        // The parent is tried when the stored value names a folder one level
                        // inside a data root.
                        if (!string.IsNullOrEmpty(parentPath) && HasWeChatStructure(parentPath))
                        {
                            AddIfNew(result, parentPath);
                        }
                        else
                        {
                            // This value is added without passing the structure check, so the
                            // first entry may not be a verified data root.
                            result.Add(regPath); // 降级尝试
                        }
                    }
                }
                else
                {
                    // 不存在则向上一级查找
                    string parentDir = Path.GetDirectoryName(regPath);
                    // When the stored folder no longer exists, each sibling under its parent is
                    // tested instead. For example, a stale D:\Docs\WeChat Files leads to a test of
                    // every folder directly in D:\Docs.
                    if (!string.IsNullOrEmpty(parentDir) && Directory.Exists(parentDir))
                    {
                        var candidates = Directory.GetDirectories(parentDir);
                        foreach (var dir in candidates)
                        {
                            if (HasWeChatStructure(dir))
                            {
                                AddIfNew(result, dir);
                            }
                        }
                    }
                }
            }

            // This second registry value is accepted as long as the folder exists; it gets no
            // structure check.
            string regFileSavePath = ReadRegistryValue(RegistryHive.CurrentUser,
                @"Software\Tencent\WeChat",
                "FileSavePath");
            if (!string.IsNullOrEmpty(regFileSavePath) && Directory.Exists(regFileSavePath))
            {
                AddIfNew(result, regFileSavePath);
            }

            // Both uninstall key paths are read. Each existing InstallLocation has its own
            // subfolders scanned, and then those of its parent folder.
            var uninstallSubkeys = new[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\WeChat",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\WeChat"
            };
            foreach (var subKey in uninstallSubkeys)
            {
                string installLocation = ReadRegistryValue(RegistryHive.LocalMachine,
                    subKey,
                    "InstallLocation");
                if (!string.IsNullOrEmpty(installLocation) && Directory.Exists(installLocation))
                {
                    // FindWeChatDirsInParent tests only the children of the folder it is given, so
                    // the parent scan on the next lines is what reaches siblings of the install
                    // folder.
                    FindWeChatDirsInParent(result, installLocation);
                    string upperLevel = Directory.GetParent(installLocation)?.FullName;
                    if (!string.IsNullOrEmpty(upperLevel))
                    {
                        FindWeChatDirsInParent(result, upperLevel);
                    }
                }
            }

            // 优先级4: 常规Documents路径
            string myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // This runs before the Documents scan, so folders named in config files appear in the
            // list ahead of those found by scanning.
            TryParseConfigIni(result, myDocuments);
            // Only direct children of Documents are tested. HasWeChatStructure itself looks one
            // level deeper into wxid_-style folders.
            if (Directory.Exists(myDocuments))
            {
                try
                {
                    var documentsDirs = SafeEnumerateDirectories(myDocuments);
                    foreach (var dir in documentsDirs)
                    {
                        if (HasWeChatStructure(dir))
                        {
                            AddIfNew(result, dir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[优先级4] 遍历Documents失败: {ex.Message}");
                }
            }

            // 优先级5: 尝试查找用户目录下的Documents
            string userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string userDocuments = Path.Combine(userProfile, "Documents");
            // Skipped when the path is the same string as the Documents folder already scanned.
            // Any repeated hits would be dropped by AddIfNew anyway.
            if (Directory.Exists(userDocuments) && userDocuments != myDocuments)
            {
                try
                {
                    var documentsDirs = SafeEnumerateDirectories(userDocuments);
                    foreach (var dir in documentsDirs)
                    {
                        if (HasWeChatStructure(dir))
                        {
                            AddIfNew(result, dir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[优先级5] 遍历UserProfile\\Documents失败: {ex.Message}");
                }
            }

            try
            {
                // Each running WeChat process adds its executable folder and that folder's parent
                // as scan roots. MainModule can throw, for example when access is denied. The
                // inner catch absorbs this, so the remaining processes are still tried.
                var wechatProcesses = Process.GetProcessesByName("WeChat");
                foreach (var process in wechatProcesses)
                {
                    try
                    {
                        string exePath = process.MainModule?.FileName;
                        if (!string.IsNullOrEmpty(exePath))
                        {
                            string exeDir = Path.GetDirectoryName(exePath);
                            if (!string.IsNullOrEmpty(exeDir))
                            {
                                FindWeChatDirsInParent(result, exeDir);
                                string exeParent = Directory.GetParent(exeDir)?.FullName;
                                if (!string.IsNullOrEmpty(exeParent))
                                {
                                    FindWeChatDirsInParent(result, exeParent);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"[优先级6] 读取微信进程路径失败: {ex.Message}");
                    }
                    finally
                    {
                        // Each Process object is disposed whether or not its path could be read.
                        process.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[优先级6] 查找微信进程失败: {ex.Message}");
            }

            foreach (var path in result)
            {
                // Prints the final list to the debug output only; the result is not changed.
                Debug.WriteLine($"- {path}");
            }

            return result;
        }

        /// <summary>
        /// 判断目录是否是微信数据目录结构
        /// </summary>
        private static bool HasWeChatStructure(string directory)
        {
            // A folder qualifies in either of two ways. First, it has a child named with a wxid_,
            // Mwxid_ or WeChatFiles_ prefix that holds at least two marker folders. Second, the
            // folder itself holds WeChatAppStore Files or at least three marker folders. Example:
            // C:\X qualifies if C:\X\wxid_abc holds FileStorage and msg, but fails if C:\X holds
            // only cache and temp. Any exception gives false.
            try
            {
                if (!Directory.Exists(directory)) return false;

                // Marker names are compared without regard to case in both tests.
                var markers = new[] { "FileStorage", "msg", "config", "db_storage", "cache", "resource", "apm_record", "temp", "business", "MsgAttach" };
                var subDirs = SafeEnumerateDirectories(directory);
                foreach (var sub in subDirs)
                {
                    string folderName = Path.GetFileName(sub);
                    if (folderName.StartsWith("wxid_", StringComparison.OrdinalIgnoreCase) ||
                        folderName.StartsWith("Mwxid_", StringComparison.OrdinalIgnoreCase) ||
                        folderName.StartsWith("WeChatFiles_", StringComparison.OrdinalIgnoreCase))
                    {
                        var innerDirs = SafeEnumerateDirectories(sub).Select(Path.GetFileName).ToHashSet(StringComparer.OrdinalIgnoreCase);
                        int matches = innerDirs.Count(d => markers.Contains(d, StringComparer.OrdinalIgnoreCase));
                        // Returns at the first qualifying account folder; later folders are not
                        // looked at.
                        if (matches >= 2) return true;
                    }
                }

                // The folder is listed again for the direct test, which lets a path that is itself
                // an account folder with three markers pass.
                var currentDirs = SafeEnumerateDirectories(directory).Select(Path.GetFileName).ToHashSet(StringComparer.OrdinalIgnoreCase);
                if (currentDirs.Contains("WeChatAppStore Files")) return true;
                // Intersect counts distinct names, so each marker counts at most once.
                int directMatches = currentDirs.Intersect(markers, StringComparer.OrdinalIgnoreCase).Count();
                if (directMatches >= 3) return true;
            }
            catch { }
            return false;
        }

        private static IEnumerable<string> SafeEnumerateDirectories(string rootDir)
        {
            // Returns a fully built list rather than a lazy sequence, so errors are raised inside
            // this method and not in the caller's loop. A missing or unreadable root gives an
            // empty list. An error partway through returns the folders gathered up to that point.
            var result = new List<string>();
            try
            {
                if (!Directory.Exists(rootDir)) return result;
                var dirs = Directory.EnumerateDirectories(rootDir);
                foreach (var dir in dirs)
                {
                    try
                    {
                        // The timestamp read works as a probe: a child whose read throws is left
                        // out of the result.
                        Directory.GetCreationTime(dir);
                        result.Add(dir);
                    }
                    catch (UnauthorizedAccessException) { }
                    catch (IOException) { }
                    catch { }
                }
            }
            catch { }
            return result;
        }

        private static void FindWeChatDirsInParent(List<string> result, string parentDir)
        {
            // Only the immediate children of parentDir are tested, not parentDir itself. Errors
            // are swallowed so the caller's search goes on.
            try
            {
                if (!Directory.Exists(parentDir)) return;
                var dirs = SafeEnumerateDirectories(parentDir);
                foreach (var dir in dirs)
                {
                    if (HasWeChatStructure(dir))
                    {
                        AddIfNew(result, dir);
                    }
                }
            }
            catch { }
        }

        private static void TryParseConfigIni(List<string> result, string myDocs)
        {
            // Reads two sources. The first is config.ini files in wxid_ folders two levels below
            // Documents. The second is every .ini file in the xwechat config folder under roaming
            // AppData.
            try
            {
                if (!Directory.Exists(myDocs)) return;
                var userDirs = SafeEnumerateDirectories(myDocs);
                foreach (var userDir in userDirs)
                {
                    try
                    {
                        var subDirs = SafeEnumerateDirectories(userDir);
                        foreach (var subDir in subDirs)
                        {
                            // Only the wxid_ prefix is matched here, while HasWeChatStructure also
                            // accepts Mwxid_ and WeChatFiles_.
                            if (Path.GetFileName(subDir).StartsWith("wxid_", StringComparison.OrdinalIgnoreCase))
                            {
                                string cfgPath = Path.Combine(subDir, "config.ini");
                                if (File.Exists(cfgPath))
                                {
                                    try
                                    {
                                        var lines = File.ReadAllLines(cfgPath);
                                        foreach (var line in lines)
                                        {
                                            // Only the first FileSavePath= line is used. Both
                                            // break statements stop reading the file after it,
                                            // whether or not it produced a folder.
                                            if (line.StartsWith("FileSavePath=", StringComparison.OrdinalIgnoreCase))
                                            {
                                                // Everything after the first '=' becomes the path,
                                                // trimmed. For example, "FileSavePath= D:\Data "
                                                // gives "D:\Data".
                                                string path = line.Substring(line.IndexOf('=') + 1).Trim();
                                                if (string.IsNullOrEmpty(path)) break;

                                                if (HasWeChatStructure(path))
                                                {
                                                    AddIfNew(result, path);
                                                }

                                                // The parent is tested as well, so a value that
                                                // names a folder one level inside a data root still
                                                // yields the root.
                                                string parent = Directory.GetParent(path)?.FullName;
                                                if (!string.IsNullOrEmpty(parent) && HasWeChatStructure(parent))
                                                {
                                                    AddIfNew(result, parent);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    catch { }
                }

                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string xwechatCfg = Path.Combine(appData, "Tencent", "xwechat", "config");
                if (Directory.Exists(xwechatCfg))
                {
                    try
                    {
                        // A failure on one ini file skips only that file, because of the inner
                        // catch.
                        var iniFiles = Directory.GetFiles(xwechatCfg, "*.ini");
                        foreach (var iniFile in iniFiles)
                        {
                            try
                            {
                                var lines = File.ReadAllLines(iniFile);
                                foreach (var line in lines)
                                {
                                    // Each non-blank line is taken as a whole path, except the
                                    // literal MyDocument: line.
                                    string path = line.Trim();
                                    if (string.IsNullOrEmpty(path) || path == "MyDocument:") continue;
                                    if (HasWeChatStructure(path))
                                    {
                                        AddIfNew(result, path);
                                    }
                                    else
                                    {
                                        // 尝试进入子目录找xwechat_files
                                        string xwechatFiles = Path.Combine(path, "xwechat_files");
                                        // When a line's folder does not qualify, its xwechat_files
                                        // and WeChat Files subfolders are tested. Either one, or
                                        // both, can be added.
                                        if (HasWeChatStructure(xwechatFiles)) AddIfNew(result, xwechatFiles);
                                        string weChatFiles = Path.Combine(path, "WeChat Files");
                                        if (HasWeChatStructure(weChatFiles)) AddIfNew(result, weChatFiles);
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// 获取微信数据目录（向后兼容）
        /// </summary>
        /// <returns>微信数据目录路径</returns>
        public static string GetWeChatAppDataPath()
        {
            // Prefers Tencent\WeChat under roaming AppData and falls back to Tencent\xwechat. When
            // neither folder exists it still returns the WeChat path, so callers must check that
            // the folder exists.
            var applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var weChatPath = Path.Combine(applicationData, "Tencent", "WeChat");

            if (Directory.Exists(weChatPath))
            {
                return weChatPath;
            }

            var xwechatPath = Path.Combine(applicationData, "Tencent", "xwechat");
            if (Directory.Exists(xwechatPath))
            {
                return xwechatPath;
            }

            return weChatPath;
        }

        /// <summary>
        /// 获取所有可能的微信数据目录
        /// </summary>
        /// <returns>所有微信数据目录路径列表</returns>
        public static List<string> GetWeChatAllAppDataPaths()
        {
            // Returns zero, one or both of the two roaming AppData folders, with WeChat first. The
            // list is empty when neither folder exists.
            var applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var possiblePaths = new List<string>();

            var weChatPath = Path.Combine(applicationData, "Tencent", "WeChat");
            var xwechatPath = Path.Combine(applicationData, "Tencent", "xwechat");

            if (Directory.Exists(weChatPath))
            {
                possiblePaths.Add(weChatPath);
            }

            if (Directory.Exists(xwechatPath))
            {
                possiblePaths.Add(xwechatPath);
            }

            return possiblePaths;
        }

        /// <summary>
        /// 获取微信本地数据目录
        /// </summary>
        /// <returns>微信本地数据目录路径</returns>
        public static string GetWeChatLocalAppDataPath()
        {
            // Same choice as GetWeChatAppDataPath, but under LocalApplicationData. It likewise
            // returns the WeChat path when neither folder exists.
            var localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var weChatPath = Path.Combine(localApplicationData, "Tencent", "WeChat");

            if (Directory.Exists(weChatPath))
            {
                return weChatPath;
            }

            var xwechatPath = Path.Combine(localApplicationData, "Tencent", "xwechat");
            if (Directory.Exists(xwechatPath))
            {
                return xwechatPath;
            }

            return weChatPath;
        }

        /// <summary>
        /// 获取所有可能的微信本地数据目录
        /// </summary>
        /// <returns>所有微信本地数据目录路径列表</returns>
        public static List<string> GetWeChatAllLocalAppDataPaths()
        {
            // Same as GetWeChatAllAppDataPaths under LocalApplicationData, in the same order and
            // with the same empty result.
            var localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var possiblePaths = new List<string>();

            var weChatPath = Path.Combine(localApplicationData, "Tencent", "WeChat");
            var xwechatPath = Path.Combine(localApplicationData, "Tencent", "xwechat");

            if (Directory.Exists(weChatPath))
            {
                possiblePaths.Add(weChatPath);
            }

            if (Directory.Exists(xwechatPath))
            {
                possiblePaths.Add(xwechatPath);
            }

            return possiblePaths;
        }

        /// <summary>
        /// 获取微信缓存子目录列表
        /// </summary>
        /// <returns>微信缓存子目录路径</returns>
        public static string[] GetWeChatCacheSubDirectories()
        {
            // The entries are paths relative to a data folder, separated by backslashes. Each call
            // builds a new array, so a caller may change its copy without affecting others.
            return new string[]
            {
                // 新版微信缓存路径
                "FileStorage\\File",
                "FileStorage\\Image",
                "FileStorage\\Video",
                "FileStorage\\MsgAttach",
                "FileStorage\\MsgFile",
                // 旧版微信缓存路径
                "cache",
                "temp",
                "apm_record",
                "resource",
                "business",
                "MsgAttach",
                "MsgFile",
                // 微信聊天记录缓存
                "msg\\attach",
                "msg\\file",
                "msg\\video",
                "msg\\migrate\\file",
                "msg\\migrate\\video"
            };
        }

        /// <summary>
        /// 获取微信缓存项显示名称和描述
        /// </summary>
        /// <returns>微信缓存项显示名称和描述</returns>
        public static Dictionary<string, (string DisplayName, string Description, string Category)> GetCacheItemDisplayNames()
        {
            // The keys match the last folder name of the FileStorage and older entries in
            // GetWeChatCacheSubDirectories. They match the msg entries with backslashes written as
            // underscores, e.g. msg_attach. Each tuple holds a display name, a description and a
            // category, fetched from LocalizedStrings on every call. The dictionary is
            // case-sensitive, so "msgattach" will not find MsgAttach. A repeated key in this
            // initializer would throw when the method runs.
            return new Dictionary<string, (string, string, string)>
            {
                // 微信新版缓存路径
                { "File", (LocalizedStrings.Get("Common_ChatFile"), LocalizedStrings.Get("WeChatPathHelper_SendAndReceiveFilesInWeChatChat"), LocalizedStrings.Get("Common_ChatFile")) },
                { "Image", (LocalizedStrings.Get("Common_ImageCache"), LocalizedStrings.Get("WeChatPathHelper_WeChatChatPictureCache"), LocalizedStrings.Get("Common_ImageCache")) },
                { "Video", (LocalizedStrings.Get("Common_VideoCache"), LocalizedStrings.Get("WeChatPathHelper_WeChatChatVideoCache"), LocalizedStrings.Get("Common_VideoCache")) },
                { "MsgAttach", (LocalizedStrings.Get("WeChatPathHelper_MessageAttachments"), LocalizedStrings.Get("WeChatPathHelper_WeChatChatMessageAttachments"), LocalizedStrings.Get("Common_OtherCaches")) },
                { "MsgFile", (LocalizedStrings.Get("WeChatPathHelper_MessageFile"), LocalizedStrings.Get("WeChatPathHelper_WeChatChatMessageFile"), LocalizedStrings.Get("Common_ChatFile")) },
                // 微信聊天记录缓存
                { "cache", (LocalizedStrings.Get("Common_ApplicationCache"), LocalizedStrings.Get("WeChatPathHelper_WeChatRunsCacheFiles"), LocalizedStrings.Get("Common_OtherCaches")) },
                { "temp", (LocalizedStrings.Get("Common_TemporaryFiles"), LocalizedStrings.Get("WeChatPathHelper_WeChatTemporaryFiles"), LocalizedStrings.Get("Common_OtherCaches")) },
                { "apm_record", (LocalizedStrings.Get("WeChatPathHelper_PerformanceLog"), LocalizedStrings.Get("WeChatPathHelper_WeChatPerformanceMonitoringLog"), LocalizedStrings.Get("Common_OtherCaches")) },
                { "resource", (LocalizedStrings.Get("WeChatPathHelper_ResourceCache"), LocalizedStrings.Get("WeChatPathHelper_WeChatResourceFileCache"), LocalizedStrings.Get("Common_OtherCaches")) },
                { "business", (LocalizedStrings.Get("WeChatPathHelper_BusinessCache"), LocalizedStrings.Get("WeChatPathHelper_WeChatBusinessModuleCache"), LocalizedStrings.Get("Common_OtherCaches")) },
                { "msg_attach", (LocalizedStrings.Get("WeChatPathHelper_ChatPictures"), LocalizedStrings.Get("WeChatPathHelper_WeChatChatPicturesAndEmoticons"), LocalizedStrings.Get("Common_ImageCache")) },
                { "msg_file", (LocalizedStrings.Get("Common_ChatFile"), LocalizedStrings.Get("WeChatPathHelper_FilesSentAndReceivedInWeChatChat"), LocalizedStrings.Get("Common_ChatFile")) },
                { "msg_video", (LocalizedStrings.Get("WeChatPathHelper_ChatVideo"), LocalizedStrings.Get("WeChatPathHelper_WechatChatVideo"), LocalizedStrings.Get("Common_VideoCache")) },
                { "msg_migrate_file", (LocalizedStrings.Get("WeChatPathHelper_HistoricalDocuments"), LocalizedStrings.Get("WeChatPathHelper_HistoricalFilesOfOldVersionOfWeChatMigration"), LocalizedStrings.Get("Common_ChatFile")) },
                { "msg_migrate_video", (LocalizedStrings.Get("WeChatPathHelper_HistoricalVideo"), LocalizedStrings.Get("WeChatPathHelper_HistoricalVideoOfMigrationFromOldVersionOfWeChat"), LocalizedStrings.Get("Common_VideoCache")) }
            };
        }

        /// <summary>
        /// 添加路径到结果列表（如果不存在）
        /// </summary>
        private static void AddIfNew(List<string> list, string path)
        {
            // A linear check that ignores case, so C:\A and c:\a count as one and the first
            // spelling is kept. Paths that differ only by a trailing separator are still treated
            // as different.
            if (!list.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                list.Add(path);
                Debug.WriteLine($"添加微信路径: {path}");
            }
        }

        /// <summary>
        /// 从注册表读取值
        /// </summary>
        private static string ReadRegistryValue(RegistryHive hive, string subKey, string valueName)
        {
            // Only CurrentUser and LocalMachine are mapped; any other hive gives null. A missing
            // key, a value that is not a string (such as a DWORD) or any exception also gives
            // null. Callers treat that as not found through IsNullOrEmpty.
            try
            {
                using (var baseKey = hive == RegistryHive.CurrentUser ? Registry.CurrentUser :
                                     hive == RegistryHive.LocalMachine ? Registry.LocalMachine :
                                     null)
                {
                    if (baseKey == null) return null;

                    using (var key = baseKey.OpenSubKey(subKey))
                    {
                        return key?.GetValue(valueName) as string;
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
