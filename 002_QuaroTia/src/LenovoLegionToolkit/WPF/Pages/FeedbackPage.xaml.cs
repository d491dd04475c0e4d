/*
 * Shows a web feedback form in an embedded WebView2 control, keyed by this machine's serial
 * number. When the page loads, the serial is read over WMI and appended to a fixed query URL. A
 * WebView2 environment with its own data folder under local app data is created before navigation
 * starts. After each finished navigation, injected styles hide scrollbars and make the page
 * background transparent; setup failures only reach the trace log.
 */
using System;
using System.IO;
using System.Management;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Wpf.Ui.Controls;
using LenovoLegionToolkit.Lib.Utils;

namespace LenovoLegionToolkit.WPF.Pages;

public partial class FeedbackPage : UiPage
{
    private const string FEEDBACK_BASE_URL = "https://feedback.example/feedback-pc/feedback?snCode=";

    public FeedbackPage()
    {
        InitializeComponent();

        Loaded += FeedbackPage_Loaded;
    }

    /// <summary>
    /// Being async void, this handler must catch everything itself, since no caller can observe its
    /// exceptions.
    /// </summary>
    private async void FeedbackPage_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            var serialNumber = GetSerialNumber();
            var url = FEEDBACK_BASE_URL + serialNumber;

            // 使用AppData\Local下的缓存目录
            var cacheFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "QuaroTia",
                "WebView2Cache"
            );
            // The folder must exist before the WebView2 environment uses it as its user data
            // folder.
            Directory.CreateDirectory(cacheFolder);

            var environment = await CoreWebView2Environment.CreateAsync(null, cacheFolder);
            // CoreWebView2 stays null until this completes, so the settings and event wiring below
            // depend on awaiting it first.
            await WebView.EnsureCoreWebView2Async(environment);

            WebView.CoreWebView2.Settings.IsStatusBarEnabled = false;

            // Subscribed before Source is set so the first navigation is caught; it fires on every
            // later navigation too.
            WebView.CoreWebView2.NavigationCompleted += (s, args) =>
            {
                HideScrollBar();
            };

            WebView.Source = new Uri(url);
        }
        catch (Exception ex)
        {
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Failed to load feedback page", ex);
        }
    }

    /// <summary>
    /// 获取设备SN号（使用BIOS SerialNumber）
    /// </summary>
    private string GetSerialNumber()
    {
        // The first non-blank value wins, trimmed, so " PF1ABC " becomes "PF1ABC"; an exception in
        // the BIOS query skips the product query entirely.
        try
        {
            // 使用WMI获取BIOS SerialNumber
            using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    var sn = obj["SerialNumber"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(sn))
                    {
                        return sn.Trim();
                    }
                }
            }

            // 备用方案：从Win32_ComputerSystemProduct获取
            using (var searcher = new ManagementObjectSearcher("SELECT IdentifyingNumber FROM Win32_ComputerSystemProduct"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    var sn = obj["IdentifyingNumber"]?.ToString();
                    if (!string.IsNullOrWhiteSpace(sn))
                    {
                        return sn.Trim();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            if (Log.Instance.IsTraceEnabled)
                Log.Instance.Trace($"Failed to get serial number", ex);
        }

        // Reached when neither query yields a non-blank value or either throws.
        return "12345"; // 默认SN号
    }

    private async void HideScrollBar()
    {
        try
        {
            var script = @"
                var style = document.createElement('style');
                style.textContent = `
                    html, body {
                        background: transparent !important;
                    }
                    ::-webkit-scrollbar {
                        display: none;
                    }
                    html {
                        scrollbar-width: none;
                        -ms-overflow-style: none;
                    }
                `;
                document.head.appendChild(style);
            ";

            // Each run appends another style element to the document head.
            await WebView.ExecuteScriptAsync(script);
        }
        catch
        {
            // 忽略隐藏滚动条失败
        }
    }
}
