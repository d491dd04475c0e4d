/*
 * Shows the items the security service reports as quarantined and lets the user restore or
 * permanently delete them. When the page loads it fetches the list, binds it, and switches between
 * the list and an empty-state panel. The restore and delete buttons carry the item's quarantine id
 * in their Tag. Each asks for confirmation, calls the service, reports the outcome in a message
 * box and, on success, reloads through the same load method. The back button opens a new
 * SecurityPage in the main window's frame.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using QuaroTia.Lib;
using QuaroTia.Lib.Services;
using QuaroTia.WPF.Resources;

namespace QuaroTia.WPF.Pages
{
    /// <summary>
    /// IsolatedZonePage.xaml 的交互逻辑
    /// </summary>
    public partial class IsolatedZonePage : UiPage
    {
        /// <summary>
        /// Resolved once when the page is constructed and shared by the load, restore and delete
        /// paths.
        /// </summary>
        private readonly WindowsSecurityService _securityService = IoCContainer.Resolve<WindowsSecurityService>();

        public IsolatedZonePage()
        {
            InitializeComponent();
            // Runs on every Loaded event, so the list is fetched again whenever the page is
            // reloaded into the visual tree. Failures are caught inside the load method, so this
            // async lambda does not let exceptions escape.
            Loaded += async (_, _) => await LoadIsolatedItemsAsync();
        }

        private async Task LoadIsolatedItemsAsync()
        {
            try
            {
                // ConfigureAwait(true) keeps the continuation on the UI thread, which the
                // following control updates require.
                List<WindowsSecurityService.QuarantinedItem> items = await _securityService.GetQuarantinedItemsAsync().ConfigureAwait(true);

                _isolatedItemsList.ItemsSource = items;

                // Show empty state if no items
                if (items.Count == 0)
                {
                    _isolatedItemsList.Visibility = Visibility.Collapsed;
                    _emptyState.Visibility = Visibility.Visible;
                }
                else
                {
                    _isolatedItemsList.Visibility = Visibility.Visible;
                    _emptyState.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                // Every failure, including one thrown by the service, ends here with one generic
                // message. The list keeps whatever ItemsSource and visibility it had before.
                _ = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_FailedToLoadQuarantine"),
                    LocalizedStrings.Get("Common_Mistake"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private async void RestoreItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The Tag must hold a boxed ulong. An id stored as any other type fails this
                // pattern, and the click does nothing without any message.
                if (sender is System.Windows.Controls.Button button && button.Tag is ulong quarantineId)
                {
                    System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_ConfirmFileRestore"),
                        LocalizedStrings.Get("IsolatedZonePage_ConfirmRecovery"),
                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                    // Any answer other than Yes, including closing the box, returns before the
                    // service is called.
                    if (result != System.Windows.MessageBoxResult.Yes)
                    {
                        return;
                    }

                    // A false result and a thrown exception lead to different messages. False
                    // points the user to administrator rights, while an exception shows the
                    // generic recovery failure.
                    bool success = await _securityService.RestoreQuarantinedItemAsync(quarantineId).ConfigureAwait(true);

                    if (success)
                    {
                        _ = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_TheFileHasBeenRestoredToItsOriginalPath"),
                            LocalizedStrings.Get("Common_Success"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        // The reload has its own try/catch, so a failure here shows the load error
                        // rather than a restore error.
                        await LoadIsolatedItemsAsync(); // Reload list
                    }
                    else
                    {
                        _ = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_RestoreFailedPleaseEnsureAdministratorRightsAreGranted"),
                            LocalizedStrings.Get("Common_Mistake"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception)
            {
                _ = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_RecoveryFailed"),
                    LocalizedStrings.Get("Common_Mistake"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Follows the same flow as restore, but uses a Warning icon and the service's remove call.
        /// </summary>
        private async void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is System.Windows.Controls.Button button && button.Tag is ulong quarantineId)
                {
                    System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_ConfirmPermanentFileDeletion"),
                        LocalizedStrings.Get("IsolatedZonePage_ConfirmDeletion"),
                        System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                    if (result != System.Windows.MessageBoxResult.Yes)
                    {
                        return;
                    }

                    // As with restore, false selects the administrator-rights message, and an
                    // exception falls to the generic delete failure below.
                    bool success = await _securityService.RemoveQuarantinedItemAsync(quarantineId).ConfigureAwait(true);

                    if (success)
                    {
                        _ = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_FileHasBeenCompletelyDeleted"),
                            LocalizedStrings.Get("Common_Success"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        // Refreshes the list so the deleted entry disappears. If the refresh
                        // fails, it reports its own load error.
                        await LoadIsolatedItemsAsync(); // Reload list
                    }
                    else
                    {
                        _ = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_DeletionFailedPleaseEnsureAdministratorRightsAreGranted"),
                            LocalizedStrings.Get("Common_Mistake"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception)
            {
                _ = System.Windows.MessageBox.Show(LocalizedStrings.Get("IsolatedZonePage_DeleteFailed"),
                    LocalizedStrings.Get("Common_Mistake"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Navigate back to security page
                Windows.MainWindow? mainWindow = System.Windows.Window.GetWindow(this) as Windows.MainWindow;
                if (mainWindow != null)
                {
                    // The frame is looked up by its XAML name. If the window isn't a MainWindow or
                    // no Frame has that name, navigation is skipped.
                    System.Windows.Controls.Frame? mainFrame = mainWindow.FindName("_rootFrame") as System.Windows.Controls.Frame;
                    // Navigates to a new SecurityPage instance instead of going back through the
                    // frame's journal.
                    _ = mainFrame?.Navigate(new SecurityPage());
                }
            }
            catch (Exception)
            {
                // Ignore navigation errors
            }
        }
    }
}
