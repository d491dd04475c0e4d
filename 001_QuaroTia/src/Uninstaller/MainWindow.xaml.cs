/*
 * Drives an uninstall from a WPF window. The button handler swaps the options panel for a progress
 * panel and runs Uninstall on a thread-pool task. Uninstall stops the main program, removes
 * shortcuts, the autorun scheduled task and the uninstall registry key, optionally the data
 * folders, then the installation folder's contents. The running uninstaller cannot delete its own
 * file, so a temporary cmd script removes the folder after shutdown. _isUninstalling blocks Cancel
 * and closing during the run.
 */
using QuaroTia.Build;
using System;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

namespace QuaroTia.Uninstaller;

public partial class MainWindow : Window
{
    private const string ProductName = BuildVariant.ProductName;
    private const string ProcessName = "Lannofen PC Manager";
    private const string UninstallRegistryPath =
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\QuaroTia";

    /// <summary>
    /// True from the start of an uninstall until it finishes or fails; Cancel and OnClosing both
    /// check it so the window cannot be closed mid-run.
    /// </summary>
    private bool _isUninstalling;

    /// <summary>
    /// Picks English text only when ProductName has no CJK ideographs; the current ProductName
    /// contains them, so the Chinese strings are used.
    /// </summary>
    private static bool UseEnglish => !ContainsChinese(ProductName);

    public MainWindow()
    {
        InitializeComponent();

        ApplyVariantText();
    }

    private void ApplyVariantText()
    {
        Title = UseEnglish ? "Uninstall 雷神电脑管家" : "卸载雷神电脑管家";
        TitleText.Text = Title;
        DescriptionText.Text = UseEnglish
            ? "This will remove the application from your computer."
            : "此操作将从电脑中删除应用程序。";
        RemoveUserDataCheckBox.Content = UseEnglish
            ? "Also remove user settings and cached data"
            : "同时删除用户配置和缓存数据";
        RetentionNoteText.Text = UseEnglish
            ? "Sign-in information, preferences, and logs will be kept unless you select the option above."
            : "登录信息、偏好设置和日志将被保留，除非勾选以上选项。";
        ProgressStatusText.Text = UseEnglish
            ? "Uninstalling, please wait..."
            : "正在卸载，请稍候...";
        CancelButton.Content = UseEnglish ? "Cancel" : "取消";
        UninstallButton.Content = UseEnglish ? "Uninstall" : "确认卸载";
    }

    private async void UninstallButton_Click(object sender, RoutedEventArgs e)
    {
        _isUninstalling = true;

        OptionsPanel.Visibility = Visibility.Collapsed;
        ProgressPanel.Visibility = Visibility.Visible;
        CancelButton.IsEnabled = false;
        UninstallButton.IsEnabled = false;
        TitleText.Text = UseEnglish ? "Uninstalling" : "正在卸载";
        DescriptionText.Text = UseEnglish
            ? "Removing program files and system shortcuts."
            : "正在删除程序文件和系统快捷方式。";

        // Uninstall runs off the UI thread so the progress panel stays responsive; an exception
        // thrown inside it is rethrown here by await.
        try
        {
            await Task.Run(Uninstall);

            // Cleared before Shutdown so OnClosing stops setting e.Cancel when the window is
            // closed during shutdown.
            _isUninstalling = false;
            Application.Current.Shutdown();
        }
        catch (Exception exception)
        {
            _isUninstalling = false;

            ProgressPanel.Visibility = Visibility.Collapsed;
            OptionsPanel.Visibility = Visibility.Visible;
            CancelButton.IsEnabled = true;
            UninstallButton.IsEnabled = true;
            TitleText.Text = UseEnglish ? "Uninstallation failed" : "卸载失败";
            DescriptionText.Text = exception.Message;

            MessageBox.Show(
                UseEnglish
                    ? $"An error occurred during uninstallation:\n{exception.Message}"
                    : $"卸载过程中发生错误：\n{exception.Message}",
                ProductName,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        if (_isUninstalling)
            return;

        Close();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (_isUninstalling)
        {
            e.Cancel = true;
            return;
        }

        base.OnClosing(e);
    }

    private void Uninstall()
    {
        // Stopping the main program first releases its files before the deletions below; a step
        // that throws, such as the registry or Start Menu delete, aborts the rest and reaches the
        // click handler's catch.
        StopApplication();
        DeleteShortcuts();
        DeleteAutorunTasks();

        // throwOnMissingSubKey false makes a missing key a no-op, so a second run does not fail
        // here.
        Registry.LocalMachine.DeleteSubKeyTree(
            UninstallRegistryPath,
            throwOnMissingSubKey: false);

        // Uninstall runs on a thread-pool thread, so the check box is read through its Dispatcher
        // on the UI thread.
        var removeUserData = RemoveUserDataCheckBox.Dispatcher.Invoke(
            () => RemoveUserDataCheckBox.IsChecked == true);

        if (removeUserData)
        {
            DeleteUserData();
        }

        var installPath = AppContext.BaseDirectory;

        // The folder is emptied only when the main executable sits beside the uninstaller; a copy
        // run from some other folder deletes nothing here.
        if (IsInstallationDirectory(installPath))
        {
            DeleteInstallationDirectoryContents(installPath);
            ScheduleInstallationDirectoryRemoval(installPath);
        }
    }

    private static void StopApplication()
    {
        foreach (var process in Process.GetProcessesByName(ProcessName))
        {
            try
            {
                // Kills child processes too, then waits up to 5 seconds for exit before moving on.
                process.Kill(entireProcessTree: true);
                process.WaitForExit(5000);
            }
            catch
            {
                // Ignore locked or access-denied processes
            }
            finally
            {
                process.Dispose();
            }
        }
    }

    private static void DeleteShortcuts()
    {
        var desktopShortcutPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
            ProductName + ".lnk");

        DeleteFile(desktopShortcutPath);

        var startMenuDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms),
            ProductName);

        // Unlike the desktop shortcut, this delete is not wrapped in a try, so a locked file here
        // propagates out of Uninstall.
        if (Directory.Exists(startMenuDirectory))
        {
            Directory.Delete(startMenuDirectory, recursive: true);
        }
    }

    private static void DeleteAutorunTasks() =>
        DeleteScheduledTask("QuaroTia_Autorun_6efcc882-924c-4cbc-8fec-f45c25696f98");

    private static void DeleteScheduledTask(string taskName)
    {
        try
        {
            // /F deletes the task without prompting; the exit code is not checked, so only a
            // failure to start schtasks reaches the catch.
            var startInfo = new ProcessStartInfo("schtasks.exe")
            {
                Arguments = $"/Delete /TN \"{taskName}\" /F",
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
            };

            using var process = Process.Start(startInfo);
            process?.WaitForExit(5000);
        }
        catch
        {
            // Ignore a task that does not exist or cannot be changed.
        }
    }

    private static void DeleteUserData()
    {
        // Local, roaming and machine-wide app-data folders; each is deleted in its own try so one
        // locked folder does not stop the others.
        var userDataDirectories = new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuaroTia"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuaroTia"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuaroTia")
        };

        foreach (var directory in userDataDirectories)
        {
            try
            {
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, recursive: true);
                }
            }
            catch
            {
                // Skip locked files and continue uninstalling
            }
        }
    }

    private static bool IsInstallationDirectory(string path)
    {
        var directory = Path.GetFullPath(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        var mainExecutablePath = Path.Combine(directory, ProcessName + ".exe");
        return File.Exists(mainExecutablePath);
    }

    private static void DeleteInstallationDirectoryContents(string installPath)
    {
        var directory = Path.GetFullPath(
            installPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        // When ProcessPath is null the empty string matches no file, so every file is attempted.
        var currentExecutablePath = Environment.ProcessPath is { } processPath
            ? Path.GetFullPath(processPath)
            : string.Empty;

        // Subdirectories go first, then top-level files; each failure is swallowed so as much as
        // possible is removed.
        foreach (var childDirectory in Directory.EnumerateDirectories(directory))
        {
            try
            {
                Directory.Delete(childDirectory, true);
            }
            catch
            {
            }
        }

        foreach (var file in Directory.EnumerateFiles(directory))
        {
            try
            {
                if (string.Equals(
                    Path.GetFullPath(file),
                    currentExecutablePath,
                    StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                File.Delete(file);
            }
            catch
            {
                // The running uninstaller file is removed after this app closes.
            }
        }
    }

    private static void ScheduleInstallationDirectoryRemoval(string installPath)
    {
        var script = Path.Combine(
            Path.GetTempPath(),
            $"uninstall-lannofen-{Guid.NewGuid():N}.cmd");

        // AppContext.BaseDirectory usually ends with a separator, which is dropped so %target%
        // names the folder itself.
        var installedPath = installPath.TrimEnd(Path.DirectorySeparatorChar);

        var builder = new StringBuilder();

        builder.AppendLine("@echo off");
        // The script is written as UTF-8 (Encoding.Default), so cmd is switched to that code page
        // before it reads the path; in the console's own code page a non-ASCII path is garbled.
        builder.AppendLine("chcp 65001 >nul");
        builder.AppendLine($"set \"target={installedPath}\"");

        // Retries rmdir up to 30 times, one second apart, giving about 30 seconds for this process
        // to exit and release its own executable.
        builder.AppendLine("for /l %%i in (1,1,30) do (");
        builder.AppendLine("    rmdir /s /q \"%target%\" 2>nul");
        builder.AppendLine("    if not exist \"%target%\" goto done");
        builder.AppendLine("    timeout /t 1 /nobreak >nul");
        builder.AppendLine(")");

        builder.AppendLine(":done");
        // %~f0 expands to the script's own full path, so the temporary file removes itself after
        // the loop.
        builder.AppendLine("del \"%~f0\"");

        File.WriteAllText(script, builder.ToString(), Encoding.Default);

        var startInfo = new ProcessStartInfo("cmd.exe")
        {
            Arguments = $"/c \"\"{script}\"\"",
            CreateNoWindow = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden
        };

        // The script is started and not awaited; it keeps running after
        // Application.Current.Shutdown ends this process.
        Process.Start(startInfo);
    }

    private static bool ContainsChinese(string text) =>
        Regex.IsMatch(text, @"[\u4e00-\u9fff]");

    private static void DeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // A leftover shortcut is harmless compared with blocking uninstall.
        }
    }
}
