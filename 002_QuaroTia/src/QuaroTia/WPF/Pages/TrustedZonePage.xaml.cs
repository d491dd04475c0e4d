/*
 * Shows the trusted items returned by WindowsSecurityService, which is resolved from IoCContainer,
 * and lets the user add a file or folder or remove an entry after confirming. Each successful
 * change reloads the list from the service. The service's false result and exceptions are both
 * reported, mostly as notifications published through MessagingCenter. Awaits use
 * ConfigureAwait(true) so that ItemsSource and the dialogs are touched on the UI thread.
 */
using Microsoft.Win32;
using QuaroTia.Lib;
using QuaroTia.Lib.Services;
using QuaroTia.Lib.Messaging;
using QuaroTia.Lib.Messaging.Messages;

using System;
using System.Windows;
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Windows;
using QuaroTia.WPF.Windows.Dialogs;
using System.Windows.Controls;
using System.Threading.Tasks;

namespace QuaroTia.WPF.Pages;

public partial class TrustedZonePage : Wpf.Ui.Controls.UiPage
{
    private readonly WindowsSecurityService _securityService;
    
    public TrustedZonePage()
    {
        _securityService = IoCContainer.Resolve<WindowsSecurityService>();
        InitializeComponent();
        // The list is fetched every time the page loads, including after navigating back to it.
        Loaded += async (_, _) => await LoadTrustedItemsAsync();
    }
    
    /// <summary>
    /// Failures while publishing are swallowed. This matters because the handlers call this from
    /// their own catch blocks, and an exception there would escape an async void method.
    /// </summary>
    private void ShowToastNotification(string title, string body, bool isWarning = false)
    {
        try
        {
            // 发布通知消息到消息中心
            MessagingCenter.Publish(new NotificationMessage(
                NotificationType.TrustedZone,
                title,
                body,
                isWarning
            ));
        }
        catch (Exception)
        {
        }
    }

    private async Task LoadTrustedItemsAsync()
    {
        try
        {
            // The returned collection replaces ItemsSource wholesale; a load failure leaves the
            // previous list in place.
            var trustedItems = await _securityService.GetTrustedItemsAsync().ConfigureAwait(true);
            _trustedItemsList.ItemsSource = trustedItems;
        }
        catch (Exception)
        {
            ShowToastNotification(LocalizedStrings.Get("Common_Mistake"), LocalizedStrings.Get("TrustedZonePage_FailedToLoadTrustList"), true);
        }
    }

    private async void AddFile_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var fileDialog = new OpenFileDialog
            {
                Title = LocalizedStrings.Get("TrustedZonePage_SelectFilesToAddToTheTrustZone"),
                Filter = LocalizedStrings.Get("TrustedZonePage_AllFiles"),
                Multiselect = false
            };

            if (fileDialog.ShowDialog() == true)
            {
                // A false result means the service declined the change, distinct from an
                // exception. The message then points to administrator rights.
                var result = await _securityService.AddTrustedItemAsync(fileDialog.FileName).ConfigureAwait(true);
                if (result)
                {
                    ShowToastNotification(LocalizedStrings.Get("Common_Success"), LocalizedStrings.Get("TrustedZonePage_FileAddedToTrustZone"), false);
                    await LoadTrustedItemsAsync();
                }
                else
                {
                    ShowToastNotification(LocalizedStrings.Get("Common_Mistake"), LocalizedStrings.Get("TrustedZonePage_FailedToAddFilePleaseMakeSureAdministratorRightsAreGranted"), true);
                }
            }
        }
        catch (Exception)
        {
            // Unlike the folder and remove handlers, an exception here shows a modal message box
            // rather than a notification.
            MessageBox.Show(LocalizedStrings.Get("TrustedZonePage_FailedToAddFile"), LocalizedStrings.Get("Common_Mistake"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void AddFolder_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var folderDialog = new OpenFolderDialog
            {
                Title = LocalizedStrings.Get("TrustedZonePage_SelectFoldersToAddToTheTrustZone")
            };

            if (folderDialog.ShowDialog() == true)
            {
                var result = await _securityService.AddTrustedItemAsync(folderDialog.FolderName).ConfigureAwait(true);
                if (result)
                {
                    ShowToastNotification(LocalizedStrings.Get("Common_Success"), LocalizedStrings.Get("TrustedZonePage_FolderAddedToTrustZone"), false);
                    await LoadTrustedItemsAsync();
                }
                else
                {
                    ShowToastNotification(LocalizedStrings.Get("Common_Mistake"), LocalizedStrings.Get("TrustedZonePage_FailedToAddFolderPleaseMakeSureAdministratorRightsAreGranted"), true);
                }
            }
        }
        catch (Exception)
        {
            ShowToastNotification(LocalizedStrings.Get("Common_Mistake"), LocalizedStrings.Get("TrustedZonePage_FailedToAddFolder"), true);
        }
    }

    private async void RemoveItem_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The remove button's Tag must carry the item's path as a string; otherwise nothing
            // happens.
            if (sender is Button button && button.Tag is string path)
            {
                // Removal proceeds only when the confirmation dialog returns true; cancel or close
                // leaves the entry untouched.
                if (CustomDialogWindow.ShowDialog(LocalizedStrings.Get("TrustedZonePage_ConfirmRemoval"), LocalizedStrings.Format("TrustedZonePage_AreYouSureYouWantToMoveValueOutOfTheTrustZone", path)) == true)
                {
                    var result = await _securityService.RemoveTrustedItemAsync(path).ConfigureAwait(true);
                    if (result)
                    {
                        ShowToastNotification(LocalizedStrings.Get("Common_Success"), LocalizedStrings.Get("TrustedZonePage_MovedOutOfTrustZone"), false);
                        await LoadTrustedItemsAsync();
                    }
                    else
                    {
                        ShowToastNotification(LocalizedStrings.Get("Common_Mistake"), LocalizedStrings.Get("TrustedZonePage_RemovalFailedPleaseEnsureAdministratorRightsAreGranted"), true);
                    }
                }
            }
        }
        catch (Exception)
        {
            ShowToastNotification(LocalizedStrings.Get("Common_Mistake"), LocalizedStrings.Get("TrustedZonePage_RemovalFailed"), true);
        }
    }

    private void BackButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Navigates MainWindow's _rootFrame back to a new SecurityPage; any exception is
            // ignored and the page stays put.
            if (System.Windows.Window.GetWindow(this) is MainWindow mainWindow)
            {
                var rootFrame = mainWindow.FindName("_rootFrame") as Frame;
                rootFrame?.Navigate(new SecurityPage());
            }
        }
        catch (Exception)
        {
        }
    }
}
