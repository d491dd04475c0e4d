/*
 * Runs a WPF setup window that installs the program from a zip embedded in the installer assembly.
 * InstallAsync unpacks the zip into a temporary folder, stops any running copy, replaces the
 * contents of the chosen install folder, and then adds Start Menu shortcuts, an optional desktop
 * shortcut and an uninstall entry under HKLM. The install button drives the flow: its first click
 * installs, and after SetFinishedState the same button acts as Finish. _isInstalling keeps Cancel
 * and window closing blocked while work runs, and _isFinished changes what the button does. Every
 * install path first passes through EnsureInstallFolder, which ReplaceInstallationAsync depends on
 * because it empties the folder it is given.
 */
using QuaroTia.Build;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace QuaroTia.Installer;

public partial class MainWindow : Window
{
    private const string ProductName = BuildVariant.ProductName;
    private const string ExecutableName = "Lannofen PC Manager.exe";
    private const string UninstallerName = "QuaroTia.Uninstaller.exe";
    private const string UninstallRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\QuaroTia";

    /// <summary>
    /// True from the start of an install until it succeeds or fails; OnClosing and
    /// CancelButton_Click read it so the window cannot be closed mid-install.
    /// </summary>
    private bool _isInstalling;
    /// <summary>
    /// Set only in SetFinishedState; once true, InstallButton_Click treats a click as Finish
    /// instead of starting another install.
    /// </summary>
    private bool _isFinished;

    /// <summary>
    /// Appended to paths by EnsureInstallFolder and BrowseButton_Click, and required as the last
    /// path segment by ReplaceInstallationAsync before it deletes anything.
    /// </summary>
    private static string InstallFolderName => "QuaroTia";

    /// <summary>
    /// True only when the product name has no character in the CJK range tested by ContainsChinese;
    /// with the current Chinese product name it is false, so the Chinese strings are shown.
    /// </summary>
    private static bool UseEnglish => !ContainsChinese(ProductName);

    public MainWindow()
    {
        InitializeComponent();
        ApplyVariantText();
        // Default location is the Program Files folder plus the install folder name; the user can
        // edit or browse it before installing.
        InstallPathTextBox.Text = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            InstallFolderName);
    }

    /// <summary>
    /// Runs once from the constructor; SetInstallingState, SetFinishedState and the failure branch
    /// of InstallButton_Click later overwrite some of the same controls.
    /// </summary>
    private void ApplyVariantText()
    {
        Title = UseEnglish ? "雷神电脑管家 Setup" : "雷神电脑管家安装程序";
        ProductNameText.Text = ProductName;
        TitleText.Text = UseEnglish ? "Install 雷神电脑管家" : "安装雷神电脑管家";
        DescriptionText.Text = UseEnglish
            ? "Choose an installation location, then start the installation."
            : "请选择安装位置，然后开始安装。";
        InstallLocationLabel.Text = UseEnglish ? "Installation location" : "安装位置";
        DesktopShortcutCheckBox.Content = UseEnglish ? "Create a desktop shortcut" : "创建桌面快捷方式";
        LaunchAfterInstallCheckBox.Content = UseEnglish ? "Launch 雷神电脑管家" : "立即启动雷神电脑管家";
        ProgressText.Text = UseEnglish ? "Preparing installation..." : "正在准备安装...";
        FinishedTitleText.Text = UseEnglish ? "Installation complete" : "安装完成";
        BrowseButton.Content = UseEnglish ? "Browse" : "浏览";
        CancelButton.Content = UseEnglish ? "Cancel" : "取消";
        InstallButton.Content = UseEnglish ? "Install now" : "立即安装";
    }

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        var currentPath = InstallPathTextBox.Text;
        // The dialog opens in the parent of the current path when that path already exists, so it
        // shows the folder that contains the install folder; otherwise it falls back to Program
        // Files.
        var currentParent = Directory.Exists(currentPath) ? Directory.GetParent(currentPath)?.FullName : null;
        var dialog = new OpenFolderDialog
        {
            Title = UseEnglish ? "Choose installation location" : "选择安装位置",
            InitialDirectory = currentParent ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
        };

        if (dialog.ShowDialog(this) == true)
        {
            // The install folder name is always appended, so picking D:\Apps gives
            // D:\Apps\QuaroTia.
            InstallPathTextBox.Text = Path.Combine(dialog.FolderName, InstallFolderName);
        }
    }

    private async void InstallButton_Click(object sender, RoutedEventArgs e)
    {
        // After a successful install the same button is labelled Finish, so this branch optionally
        // launches the installed program and then closes without installing again.
        if (_isFinished)
        {
            if (LaunchAfterInstallCheckBox.IsChecked == true)
            {
                StartApplication(EnsureInstallFolder(InstallPathTextBox.Text));
            }

            Close();
            return;
        }

        // A blank or separator-only box makes EnsureInstallFolder return "", which the check below
        // turns into a warning instead of an install.
        var installPath = EnsureInstallFolder(InstallPathTextBox.Text.Trim());
        if (string.IsNullOrWhiteSpace(installPath))
        {
            MessageBox.Show(UseEnglish ? "Choose an installation location." : "请选择安装位置。",
                ProductName,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        try
        {
            // Set before the await so that OnClosing refuses to close the window while
            // InstallAsync is still running.
            _isInstalling = true;
            SetInstallingState();

            await InstallAsync(installPath);
            SetFinishedState();
        }
        catch (Exception ex)
        {
            // Resetting the flag and showing the options again lets the user change the path and
            // retry; the install button's label becomes Retry, and the exception text is shown
            // both in the window and in a message box.
            _isInstalling = false;
            OptionsPanel.Visibility = Visibility.Visible;
            ProgressPanel.Visibility = Visibility.Collapsed;
            CancelButton.IsEnabled = true;
            InstallButton.IsEnabled = true;
            InstallButton.Content = UseEnglish ? "Retry" : "重试";
            TitleText.Text = UseEnglish ? "Installation failed" : "安装失败";
            DescriptionText.Text = ex.Message;
            MessageBox.Show(UseEnglish ? $"An error occurred during installation:\n{ex.Message}" : $"安装过程中发生错误：\n{ex.Message}",
                ProductName,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // While an install runs this button is disabled anyway; the flag check also ignores any
        // click that still gets through.
        if (!_isInstalling)
        {
            Close();
        }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        if (_isInstalling)
        {
            // Cancelling the close keeps the window open while files are being deleted and copied,
            // including a close from the title bar.
            e.Cancel = true;
            return;
        }

        base.OnClosing(e);
    }

    private void SetInstallingState()
    {
        TitleText.Text = UseEnglish ? "Installing" : "正在安装";
        DescriptionText.Text = UseEnglish ? "Installing 雷神电脑管家 on your computer." : "正在将雷神电脑管家安装到你的电脑。";
        OptionsPanel.Visibility = Visibility.Collapsed;
        FinishedPanel.Visibility = Visibility.Collapsed;
        ProgressPanel.Visibility = Visibility.Visible;
        CancelButton.IsEnabled = false;
        InstallButton.IsEnabled = false;
    }

    private void SetFinishedState()
    {
        _isInstalling = false;
        _isFinished = true;
        TitleText.Text = UseEnglish ? "Installation complete" : "安装成功";
        DescriptionText.Text = UseEnglish ? "雷神电脑管家 is ready to use." : "雷神电脑管家已经可以使用。";
        ProgressPanel.Visibility = Visibility.Collapsed;
        FinishedPanel.Visibility = Visibility.Visible;
        CancelButton.Visibility = Visibility.Collapsed;
        InstallButton.IsEnabled = true;
        InstallButton.Content = UseEnglish ? "Finish" : "完成";
    }

    /// <summary>
    /// Normalises the path so it always ends in the install folder name. It trims whitespace and
    /// trailing separators, then appends the name unless the last segment already matches it,
    /// ignoring case. For example, "C:\Tools\" becomes "C:\Tools\QuaroTia", "D:\" becomes
    /// "D:\QuaroTia", and "C:\Tools\quarotia" is kept as typed. Blank or separator-only input
    /// returns "".
    /// </summary>
    private static string EnsureInstallFolder(string path)
    {
        var trimmed = path.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        if (string.IsNullOrEmpty(trimmed))
        {
            // The empty result is what makes InstallButton_Click show its warning.
            return trimmed;
        }

        // A drive root gets its separator back; "D:" alone would make the combined path relative
        // to that drive's current folder.
        if (trimmed.EndsWith(Path.VolumeSeparatorChar))
        {
            trimmed += Path.DirectorySeparatorChar;
        }

        if (string.Equals(Path.GetFileName(trimmed), InstallFolderName, StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }

        return Path.Combine(trimmed, InstallFolderName);
    }

    private async Task InstallAsync(string installPath)
    {
        // The "N" format gives 32 hex digits with no hyphens, so every run gets its own staging
        // folder under the user's temp path.
        var stagingPath = Path.Combine(Path.GetTempPath(), $"QuaroTia-{Guid.NewGuid():N}");

        try
        {
            Directory.CreateDirectory(stagingPath);

            ProgressText.Text = UseEnglish ? "Extracting installation files..." : "正在解压安装文件...";
            // The whole payload is unpacked before the running program is stopped or the old files
            // are removed, so a missing or bad package fails while the existing install is still
            // intact.
            await ExtractPayloadAsync(stagingPath);

            ProgressText.Text = UseEnglish ? "Closing the previous version..." : "正在关闭旧版本...";
            // Extraction fills the bar from 0 to 75; the later steps jump it to 78, 84, 93 and
            // finally 100.
            InstallProgressBar.Value = 78;
            StopRunningApplication();

            ProgressText.Text = UseEnglish ? "Writing program files..." : "正在写入程序文件...";
            InstallProgressBar.Value = 84;
            await ReplaceInstallationAsync(stagingPath, installPath);

            ProgressText.Text = UseEnglish ? "Creating shortcuts..." : "正在创建快捷方式...";
            InstallProgressBar.Value = 93;
            CreateShortcuts(installPath);
            RegisterUninstaller(installPath);

            InstallProgressBar.Value = 100;
            ProgressText.Text = UseEnglish ? "Installation complete" : "安装完成";
        }
        finally
        {
            // The staging folder is removed on success and on failure alike; TryDeleteDirectory
            // ignores any error from doing so.
            TryDeleteDirectory(stagingPath);
        }
    }

    private async Task ExtractPayloadAsync(string destination)
    {
        await using var payloadStream = Assembly.GetExecutingAssembly()
            .GetManifestResourceStream("QuaroTia.Installer.Product.zip");

        if (payloadStream is null)
        {
            throw new InvalidOperationException(UseEnglish ? "The installation package is missing program files. Please rebuild the installer." : "安装包中缺少程序文件，请重新运行打包脚本。");
        }

        using var archive = new ZipArchive(payloadStream, ZipArchiveMode.Read);
        // Only file entries are counted here, since directory entries have an empty Name; this
        // array is the denominator for the progress bar.
        var files = archive.Entries.Where(entry => !string.IsNullOrEmpty(entry.Name)).ToArray();
        for (var i = 0; i < archive.Entries.Count; i++)
        {
            var entry = archive.Entries[i];

            // Every entry path is resolved and must lie under the staging folder. The separator
            // added to the prefix also rejects a sibling such as "...\QuaroTia-abcX" and the
            // staging folder itself. An entry like "..\x.dll" therefore throws.
            var entryDestination = Path.GetFullPath(Path.Combine(destination, entry.FullName));
            if (!entryDestination.StartsWith(Path.GetFullPath(destination) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(UseEnglish ? "The installation package contains an invalid path." : "安装包包含无效路径。");
            }

            if (string.IsNullOrEmpty(entry.Name))
            {
                Directory.CreateDirectory(entryDestination);
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(entryDestination)!);
            await using var input = entry.Open();
            await using var output = new FileStream(entryDestination, FileMode.Create, FileAccess.Write, FileShare.None);
            await input.CopyToAsync(output);
            // The progress value is the entry's position among files only; for example, the second
            // of four files gives 2 * 75 / 4 = 37.5.
            var completed = Array.IndexOf(files, entry) + 1;
            if (completed > 0)
            {
                InstallProgressBar.Value = (double)completed * 75 / files.Length;
            }
        }
    }

    private static async Task ReplaceInstallationAsync(string source, string destination)
    {
        // Everything inside destination is deleted below, so this method refuses any folder whose
        // last segment is not the install folder name (ignoring case). For example, "C:\Program
        // Files" throws, and "C:\Program Files\QuaroTia" passes.
        if (!string.Equals(
                Path.GetFileName(destination.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
                InstallFolderName,
                StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Refusing to replace a directory that is not the application install folder.");
        }

        Directory.CreateDirectory(destination);

        // Old files and folders are removed one by one, and an entry that cannot be deleted is
        // skipped, so the install continues; a skipped file with the same name as a new one is
        // then opened with FileMode.Create below.
        foreach (var existingEntry in Directory.EnumerateFileSystemEntries(destination))
        {
            try
            {
                if (Directory.Exists(existingEntry))
                {
                    Directory.Delete(existingEntry, recursive: true);
                    continue;
                }

                File.Delete(existingEntry);
            }
            catch
            {
            }
        }

        // Directories are created first so that empty folders from the package also appear in the
        // install folder; the file loop still creates each file's parent.
        foreach (var directory in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
        {
            var relativeDirectory = Path.GetRelativePath(source, directory);
            Directory.CreateDirectory(Path.Combine(destination, relativeDirectory));
        }

        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var relativeFile = Path.GetRelativePath(source, file);
            var destinationFile = Path.Combine(destination, relativeFile);
            Directory.CreateDirectory(Path.GetDirectoryName(destinationFile)!);

            await using var input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            await using var output = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None);
            await input.CopyToAsync(output);
        }
    }

    private void CreateShortcuts(string installPath)
    {
        var executablePath = Path.Combine(installPath, ExecutableName);
        // The shortcuts go into the all-users Start Menu folder, which is named after the product.
        var startMenuFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms),
            ProductName);
        Directory.CreateDirectory(startMenuFolder);

        CreateShortcut(
            Path.Combine(startMenuFolder, ProductName + ".lnk"),
            executablePath,
            installPath);

        CreateShortcut(
            Path.Combine(startMenuFolder, UseEnglish ? "Uninstall 雷神电脑管家.lnk" : "卸载雷神电脑管家.lnk"),
            Path.Combine(installPath, UninstallerName),
            installPath);

        var desktopShortcut = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
            ProductName + ".lnk");

        // When the box is unchecked, a desktop shortcut left by an earlier install is deleted, so
        // the desktop always matches the current choice.
        if (DesktopShortcutCheckBox.IsChecked == true)
        {
            CreateShortcut(desktopShortcut, executablePath, installPath);
        }
        else if (File.Exists(desktopShortcut))
        {
            File.Delete(desktopShortcut);
        }
    }

    private static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory)
    {
        // The shortcut is made through the WScript.Shell COM object, found by ProgID and used
        // through late-bound dynamic calls; if that ProgID is not registered, the whole install
        // fails.
        var shellType = Type.GetTypeFromProgID("WScript.Shell");
        if (shellType is null)
        {
            throw new InvalidOperationException(UseEnglish ? "Unable to create the shortcut." : "无法创建快捷方式。");
        }

        dynamic shell = Activator.CreateInstance(shellType)!;
        dynamic shortcut = shell.CreateShortcut(shortcutPath);
        shortcut.TargetPath = targetPath;
        shortcut.WorkingDirectory = workingDirectory;
        // The icon always comes from the main executable in the working directory (",0" is its
        // first icon), so the uninstaller shortcut shows the program's icon too.
        shortcut.IconLocation = Path.Combine(workingDirectory, ExecutableName) + ",0";
        shortcut.Save();
    }

    private static bool ContainsChinese(string text)
    {
        // The range covers the basic CJK Unified Ideographs block, U+4E00 to U+9FFF; one matching
        // character is enough.
        return Regex.IsMatch(text, @"[\u4e00-\u9fff]");
    }

    private static void RegisterUninstaller(string installPath)
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.1";
        // The key lives in HKLM, and CreateSubKey opens an existing key, so a reinstall overwrites
        // the same values instead of adding a second entry.
        using var key = Registry.LocalMachine.CreateSubKey(UninstallRegistryPath);
        key.SetValue("DisplayName", ProductName);
        key.SetValue("DisplayVersion", version);
        key.SetValue("Publisher", BuildVariant.Publisher);
        key.SetValue("InstallLocation", installPath);
        key.SetValue("DisplayIcon", Path.Combine(installPath, ExecutableName));
        // The path is quoted because the default location under Program Files contains a space.
        key.SetValue("UninstallString", $"\"{Path.Combine(installPath, UninstallerName)}\"");
        // Setting NoModify and NoRepair to 1 tells Windows to offer only Uninstall for this entry.
        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
    }

    private static void StopRunningApplication()
    {
        // GetProcessesByName expects the name without ".exe", so "Lannofen PC Manager.exe" is
        // searched as "Lannofen PC Manager".
        var processName = Path.GetFileNameWithoutExtension(ExecutableName);
        foreach (var process in Process.GetProcessesByName(processName))
        {
            try
            {
                // The program is stopped before its files are replaced. Each match is killed with
                // its child processes and given up to five seconds to exit. A process that has
                // already exited or cannot be killed is ignored, and every Process object is
                // disposed.
                process.Kill(entireProcessTree: true);
                process.WaitForExit(5000);
            }
            catch
            {
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    private static void StartApplication(string installPath)
    {
        // UseShellExecute starts the program through the shell, as if the user had opened it, and
        // the working directory is set to the install folder.
        var processStart = new ProcessStartInfo(Path.Combine(installPath, ExecutableName))
        {
            WorkingDirectory = installPath,
            UseShellExecute = true
        };
        Process.Start(processStart);
    }

    private static void TryDeleteDirectory(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch
        {
            // Temporary files are harmless if Windows cannot delete them immediately.
        }
    }
}
