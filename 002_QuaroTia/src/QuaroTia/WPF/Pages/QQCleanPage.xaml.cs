/*
 * Lists and deletes cache folders found under the directories returned by QQPathHelper, as a WPF
 * page. A scan runs when the page is built and again on demand: ScanQQCacheAsync sizes each known
 * subfolder on a worker thread, keeps the non-empty ones in _scanItems sorted largest first, and
 * RenderResults builds one checkbox card per item. The checkbox handlers set IsChecked on the
 * shared QQCleanItem objects and refresh the totals and the clean button. Cleaning asks for
 * confirmation, deletes the checked items' files on a worker thread with progress and cancellation
 * through _cancellationTokenSource, and always ends with a fresh scan.
 */
using QuaroTia.WPF.Resources;
using QuaroTia.WPF.Utils;
using QuaroTia.WPF.Windows.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace QuaroTia.WPF.Pages
{
    public partial class QQCleanPage
    {
        /// <summary>
        /// Replaced as a whole by every scan. The cards, the checkboxes and the total and summary
        /// methods all read this list, and the checkbox handlers change the IsChecked flags of its
        /// items in place.
        /// </summary>
        private List<QQCleanItem> _scanItems = new List<QQCleanItem>();
        /// <summary>
        /// Holds a value only while CleanButton_Click is running a cleanup; it is null before and
        /// after, so CancelButton_Click does nothing outside a cleanup.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;

        public QQCleanPage()
        {
            InitializeComponent();
            // The scan starts without being awaited so the constructor can return at once; the
            // buttons stay disabled until it finishes.
            _ = AutoScanAsync();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // The page may be hosted in a Frame, so the frame is looked up through the visual tree
            // instead of through a stored reference.
            var parentFrame = FindParentFrame();
            
            if (parentFrame != null && parentFrame.CanGoBack)
            {
                parentFrame.GoBack();
            }
            else
            {
                // Used when there is no back history. If no ancestor Frame exists, parentFrame is
                // null and the click does nothing.
                parentFrame?.Navigate(new CleanPage());
            }
        }

        /// <summary>
        /// Returns the nearest Frame above this page in the visual tree, or null when the walk
        /// reaches the root without meeting one.
        /// </summary>
        private Frame? FindParentFrame()
        {
            DependencyObject current = this;
            while (current != null)
            {
                if (current is Frame frame)
                {
                    return frame;
                }
                // GetParent returns null at the top of the tree, which ends the loop.
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        private async Task AutoScanAsync()
        {
            // Both buttons are locked during the scan. Only the scan button is turned back on
            // afterwards; the clean button is re-enabled by RenderResults through
            // UpdateCleanButtonState, and only when some item is checked.
            _scanButton.IsEnabled = false;
            _cleanButton.IsEnabled = false;

            await ScanQQCacheAsync();

            _scanButton.IsEnabled = true;
        }

        /// <summary>
        /// async void because it is an event handler. It follows the same disable, scan, re-enable
        /// steps as AutoScanAsync.
        /// </summary>
        private async void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            _scanButton.IsEnabled = false;
            _cleanButton.IsEnabled = false;

            await ScanQQCacheAsync();

            _scanButton.IsEnabled = true;
        }

        private async Task ScanQQCacheAsync()
        {
            // The old results are cleared and every summary field shows the scanning text until
            // RenderResults writes the new values.
            _emptyState.Visibility = Visibility.Visible;
            _resultsScrollViewer.Visibility = Visibility.Collapsed;
            _resultsPanel.Children.Clear();

            _totalSizeText.Text = LocalizedStrings.Get("Common_Scanning");
            _totalCacheSizeText.Text = LocalizedStrings.Get("Common_Scanning");
            _totalCacheUnitText.Text = "";
            _fileSizeText.Text = LocalizedStrings.Get("Common_Scanning");
            _imageSizeText.Text = LocalizedStrings.Get("Common_Scanning");
            _videoSizeText.Text = LocalizedStrings.Get("Common_Scanning");
            _otherSizeText.Text = LocalizedStrings.Get("Common_Scanning");

            // Filled only by the single worker thread below and read only after the await, so no
            // lock is needed.
            var items = new List<QQCleanItem>();

            await Task.Run(() =>
            {
                try
                {
                    // All file system work runs inside Task.Run so the UI thread stays responsive
                    // while large folders are walked.
                    var qqDirectories = QQPathHelper.GetQQDataDirectories();
                    
                    foreach (var qqDataPath in qqDirectories)
                    {
                        if (!Directory.Exists(qqDataPath))
                        {
                            continue;
                        }

                        try
                        {
                            // The last path segment becomes the label prefix. For a data path
                            // ending in "Acct", an item's label reads "Acct - " followed by the
                            // display name.
                            string? accountName = Path.GetFileName(qqDataPath);
                            var displayNames = QQPathHelper.GetCacheItemDisplayNames();
                            
                            // Each key is matched against GetCacheItemDisplayNames. Every entry
                            // lists one candidate folder here, but the inner loop accepts several
                            // candidates per key.
                            var cacheChecks = new (string key, string[] possibleDirs)[]
                            {
                                ("nt_temp", new[] { 
                                    Path.Combine(qqDataPath, "nt_qq", "nt_temp")
                                }),
                                ("nt_data", new[] { 
                                    Path.Combine(qqDataPath, "nt_qq", "nt_data")
                                }),
                                ("Temp", new[] { 
                                    Path.Combine(qqDataPath, "Temp")
                                }),
                                ("STemp", new[] { 
                                    Path.Combine(qqDataPath, "STemp")
                                }),
                                ("Cache", new[] { 
                                    Path.Combine(qqDataPath, "Cache")
                                }),
                                ("FileRecv", new[] { 
                                    Path.Combine(qqDataPath, "FileRecv")
                                }),
                                ("Image", new[] { 
                                    Path.Combine(qqDataPath, "Image")
                                }),
                                ("Video", new[] { 
                                    Path.Combine(qqDataPath, "Video")
                                }),
                                ("CustomFace", new[] { 
                                    Path.Combine(qqDataPath, "CustomFace")
                                }),
                                ("Misc", new[] { 
                                    Path.Combine(qqDataPath, "Misc")
                                }),
                            };

                            foreach (var (key, possibleDirs) in cacheChecks)
                            {
                                // Keys with no display entry are skipped, so the entries in the
                                // helper's table decide which of these folders can appear.
                                if (!displayNames.TryGetValue(key, out var displayInfo))
                                {
                                    continue;
                                }

                                foreach (var dirPath in possibleDirs)
                                {
                                    try
                                    {
                                        if (!Directory.Exists(dirPath))
                                        {
                                            continue;
                                        }

                                        // A missing folder or a folder of size zero adds no item,
                                        // so only folders with something to delete reach the
                                        // results.
                                        long size = GetDirectorySizeStatic(dirPath);
                                        
                                        if (size > 0)
                                        {
                                            items.Add(new QQCleanItem
                                            {
                                                Label = accountName + " - " + displayInfo.name,
                                                Description = displayInfo.description,
                                                SizeBytes = size,
                                                Category = displayInfo.category,
                                                DirectoryPath = dirPath
                                            });
                                        }
                                    }
                                    catch (Exception )
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception )
                        {
                        }
                    }
                }
                catch (Exception )
                {
                }
            });

            // Sorting largest first fixes the card order; RenderResults relies on this list order
            // when it inserts category headers.
            _scanItems = items.OrderByDescending(i => i.SizeBytes).ToList();
            
            // Called after the await, which resumes on the calling thread; Invoke makes sure
            // RenderResults runs on the UI thread that owns the controls.
            Dispatcher.Invoke(() =>
            {
                RenderResults();
            });
        }

        /// <summary>
        /// Sums file lengths recursively. A file whose length cannot be read adds nothing. A
        /// directory that cannot be listed ends the count for that level, and the sum gathered so
        /// far is returned.
        /// </summary>
        private static long GetDirectorySizeStatic(string path)
        {
            long size = 0;
            try
            {
                if (!Directory.Exists(path)) return 0;

                foreach (var file in Directory.EnumerateFiles(path))
                {
                    try
                    {
                        size += new FileInfo(file).Length;
                    }
                    catch { }
                }

                foreach (var dir in Directory.EnumerateDirectories(path))
                {
                    size += GetDirectorySizeStatic(dir);
                }
            }
            catch { }
            return size;
        }

        #region 渲染结果

        /// <summary>
        /// Rebuilds every card from _scanItems, so any change to selection or data is shown by
        /// calling it again.
        /// </summary>
        private void RenderResults()
        {
            _resultsPanel.Children.Clear();

            // With no items, the empty state and zero sizes are shown and cleaning is disabled;
            // the selection methods below are not called.
            if (_scanItems.Count == 0)
            {
                _emptyState.Visibility = Visibility.Visible;
                _resultsScrollViewer.Visibility = Visibility.Collapsed;
                _totalSizeText.Text = LocalizedStrings.Get("Common_CacheNotFound");
                _totalCacheSizeText.Text = "0";
                _totalCacheUnitText.Text = "MB";
                
                _fileSizeText.Text = "0 MB";
                _imageSizeText.Text = "0 MB";
                _videoSizeText.Text = "0 MB";
                _otherSizeText.Text = "0 MB";
                _cleanButton.IsEnabled = false;
                return;
            }

            _emptyState.Visibility = Visibility.Collapsed;
            _resultsScrollViewer.Visibility = Visibility.Visible;

            string lastCategory = "";
            foreach (var item in _scanItems)
            {
                // A header is added whenever the category differs from the previous card's.
                // Because the list is ordered by size, not by category, a category that appears
                // again after another one gets a second header.
                if (item.Category != lastCategory)
                {
                    lastCategory = item.Category;
                    var catHeader = new TextBlock
                    {
                        Text = lastCategory,
                        FontSize = 12,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CA3AF")),
                        Margin = new Thickness(0, 8, 0, 6)
                    };
                    _resultsPanel.Children.Add(catHeader);
                }

                var card = CreateResultCard(item);
                _resultsPanel.Children.Add(card);
            }

            // UpdateSummary shows all scanned sizes, while UpdateTotalSize shows only the checked
            // ones and also sets the clean button state.
            UpdateSummary();
            UpdateTotalSize();
        }

        private Border CreateResultCard(QQCleanItem item)
        {
            // The item is stored in Tag, so the card can be traced back to its data.
            var card = new Border
            {
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
                Margin = new Thickness(0, 0, 0, 6),
                Padding = new Thickness(0),
                Height = 60,
                Effect = new DropShadowEffect
                {
                    BlurRadius = 4,
                    ShadowDepth = 1,
                    Color = (Color)ColorConverter.ConvertFromString("#E5E7EB"),
                    Opacity = 0.4
                },
                Tag = item
            };

            var grid = new Grid { Margin = new Thickness(12, 0, 12, 0) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The checkbox starts from the item's current IsChecked, which is why a rebuild after
            // Select All shows the new state.
            var checkBox = new CheckBox
            {
                IsChecked = item.IsChecked,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Tag = item
            };
            // Both events go to the same handler, so checking and unchecking each update the item
            // and the totals.
            checkBox.Checked += ItemCheck_Changed;
            checkBox.Unchecked += ItemCheck_Changed;
            Grid.SetColumn(checkBox, 0);

            var infoPanel = new StackPanel 
            { 
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };
            infoPanel.Children.Add(new TextBlock
            {
                Text = item.Label,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F2937")),
                Margin = new Thickness(0, 0, 0, 2)
            });
            infoPanel.Children.Add(new TextBlock
            {
                Text = item.Description,
                FontSize = 11,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9CA3AF"))
            });
            Grid.SetColumn(infoPanel, 1);

            grid.Children.Add(checkBox);
            grid.Children.Add(infoPanel);

            // Always true for scanned items, since the scan keeps only sizes above zero.
            if (item.SizeBytes > 0)
            {
                var sizeBorder = new Border
                {
                    CornerRadius = new CornerRadius(8),
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBEAFE")),
                    Padding = new Thickness(10, 4, 10, 4),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = item.FormattedSize,
                        FontSize = 13,
                        FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#21A1FF"))
                    }
                };
                Grid.SetColumn(sizeBorder, 2);
                grid.Children.Add(sizeBorder);
            }

            card.Child = grid;
            return card;
        }

        #endregion

        #region 选择功能

        /// <summary>
        /// Copies the checkbox state into its tagged item, then refreshes the total, the Select All
        /// box and the clean button. It does not rebuild the cards.
        /// </summary>
        private void ItemCheck_Changed(object? sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb && cb.Tag is QQCleanItem item)
            {
                // A null (indeterminate) state is treated as unchecked.
                item.IsChecked = cb.IsChecked ?? false;
                UpdateTotalSize();
                UpdateSelectAllState();
                UpdateCleanButtonState();
            }
        }

        private void SelectAll_Changed(object? sender, RoutedEventArgs e)
        {
            // An indeterminate Select All box changes no item; the list is still re-rendered.
            bool isChecked = _selectAllCheckBox.IsChecked == true;
            
            if (isChecked)
            {
                foreach (var item in _scanItems)
                {
                    item.IsChecked = true;
                }
            }
            else if (_selectAllCheckBox.IsChecked == false)
            {
                foreach (var item in _scanItems)
                {
                    item.IsChecked = false;
                }
            }
            
            // A full rebuild is needed because the existing checkboxes do not follow the items'
            // IsChecked on their own.
            RenderResults();
        }

        private void UpdateSelectAllState()
        {
            bool allChecked = _scanItems.All(i => i.IsChecked);
            bool noneChecked = _scanItems.All(i => !i.IsChecked);

            // Sets three states: true when every item is checked, false when none are, and null
            // (indeterminate) for a mix.
            _selectAllCheckBox.IsChecked = allChecked ? true : (noneChecked ? false : null);
        }

        private void UpdateTotalSize()
        {
            long checkedSize = _scanItems.Where(i => i.IsChecked).Sum(i => i.SizeBytes);
            // Converts to binary megabytes. For example, 2,147,483,648 bytes gives 2048 MB, which
            // reaches 1024 and is shown as 2 GB.
            double sizeMB = checkedSize / (1024.0 * 1024.0);

            if (sizeMB >= 1024)
            {
                _totalSizeText.Text = LocalizedStrings.Format("Common_TotalValueGB", sizeMB / 1024);
            }
            else
            {
                _totalSizeText.Text = LocalizedStrings.Format("Common_TotalValueMB", sizeMB);
            }

            // The button text always uses the MB value, even when the total above is shown in GB.
            _cleanButtonText.Text = checkedSize > 0 
                ? LocalizedStrings.Format("Common_CleanNowValueMB", sizeMB)
                : LocalizedStrings.Get("Common_CleanUpNow");

            UpdateCleanButtonState();
        }

        private void UpdateCleanButtonState()
        {
            bool hasSelection = _scanItems.Any(i => i.IsChecked);
            _cleanButton.IsEnabled = hasSelection;
        }

        /// <summary>
        /// Shows the total of all scanned items, checked or not, plus one total for each of four
        /// categories.
        /// </summary>
        private void UpdateSummary()
        {
            double totalSizeMB = _scanItems.Sum(i => i.SizeBytes) / (1024.0 * 1024.0);

            if (totalSizeMB >= 1024)
            {
                _totalCacheSizeText.Text = $"{totalSizeMB / 1024.0:F1}";
                _totalCacheUnitText.Text = "GB";
            }
            else
            {
                _totalCacheSizeText.Text = $"{totalSizeMB:F1}";
                _totalCacheUnitText.Text = "MB";
            }

            // Categories are compared with localized strings, so an item adds to one of these
            // totals only if its Category holds exactly the same text. Items in other categories
            // count toward the overall total but toward none of the four.
            long fileSize = _scanItems.Where(i => i.Category == LocalizedStrings.Get("Common_ChatFile")).Sum(i => i.SizeBytes);
            long imageSize = _scanItems.Where(i => i.Category == LocalizedStrings.Get("Common_ImageCache")).Sum(i => i.SizeBytes);
            long videoSize = _scanItems.Where(i => i.Category == LocalizedStrings.Get("Common_VideoCache")).Sum(i => i.SizeBytes);
            long otherSize = _scanItems.Where(i => i.Category == LocalizedStrings.Get("Common_OtherCaches")).Sum(i => i.SizeBytes);

            _fileSizeText.Text = FormatSize(fileSize);
            _imageSizeText.Text = FormatSize(imageSize);
            _videoSizeText.Text = FormatSize(videoSize);
            _otherSizeText.Text = FormatSize(otherSize);
        }

        /// <summary>
        /// Picks the largest binary unit the value reaches. For example, 1,572,864 bytes gives "1.5
        /// MB", 1536 gives "1.5 KB" and 500 gives "500 B"; zero or less gives "0 MB".
        /// </summary>
        private string FormatSize(long bytes)
        {
            if (bytes <= 0) return "0 MB";
            if (bytes >= 1024L * 1024 * 1024)
                return $"{bytes / (1024.0 * 1024 * 1024):F1} GB";
            if (bytes >= 1024 * 1024)
                return $"{bytes / (1024.0 * 1024):F1} MB";
            if (bytes >= 1024)
                return $"{bytes / 1024.0:F1} KB";
            return $"{bytes} B";
        }

        #endregion

        #region 清理功能

        private async void CleanButton_Click(object sender, RoutedEventArgs e)
        {
            // The checked items are copied into a list first, so the cleanup works on a fixed set
            // even if _scanItems is replaced later.
            var checkedItems = _scanItems.Where(i => i.IsChecked).ToList();
            
            if (checkedItems.Count == 0)
            {
                CustomDialogWindow.ShowDialog(
                    LocalizedStrings.Get("Common_Hint"), 
                    LocalizedStrings.Get("Common_PleaseSelectTheItemsYouWantToCleanFirst"), 
                    DialogIcon.Info, 
                    false);
                return;
            }

            // The confirmation shows the item count and the estimated freed space, based on the
            // sizes from the last scan.
            string confirmMessage = LocalizedStrings.Format("QQCleanPage_AreYouSureYouWantToClearTheQQCacheOfValueItems", checkedItems.Count);
            
            double totalSizeMB = checkedItems.Sum(i => i.SizeBytes) / (1024.0 * 1024.0);
            if (totalSizeMB >= 1024)
            {
                confirmMessage += LocalizedStrings.Format("Common_ApproximatelyValueGBOfSpaceWillBeFreed", totalSizeMB / 1024.0);
            }
            else
            {
                confirmMessage += LocalizedStrings.Format("Common_ApproximatelyValueMBOfSpaceWillBeFreed", totalSizeMB);
            }

            bool? result = CustomDialogWindow.ShowDialog(LocalizedStrings.Get("Common_ConfirmCleanup"), confirmMessage, DialogIcon.Question);
            // Any dialog result other than true, including null, cancels the cleanup before
            // anything is deleted.
            if (result != true) return;

            _progressOverlay.Visibility = Visibility.Visible;
            _cleanProgress.Value = 0;
            _cleanProgressText.Text = LocalizedStrings.Get("QQCleanPage_CleaningQQCache");

            // A new token source is made for each cleanup so that CancelButton_Click cancels only
            // the current run.
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                await CleanQQCacheAsync(checkedItems, token);
            }
            catch (OperationCanceledException)
            {
                _cleanProgressText.Text = LocalizedStrings.Get("Common_CleanupCanceled");
                // The cancel message stays visible for one second before the overlay is hidden.
                await Task.Delay(1000);
            }
            finally
            {
                // Runs on success and on cancel: the overlay is hidden, the token source is
                // released and set back to null, and a rescan shows what is left on disk.
                _progressOverlay.Visibility = Visibility.Hidden;
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;

                await ScanQQCacheAsync();
            }
        }

        private async Task CleanQQCacheAsync(List<QQCleanItem> checkedItems, CancellationToken token)
        {
            int cleanedFiles = 0;
            int skippedFiles = 0;
            long totalCleanedBytes = 0;
            // 90 percent is split evenly across the items and the last 10 is set on completion.
            // With 3 items each adds 30, so the bar shows 30, 60, 90 and then 100. The caller's
            // non-zero count check prevents division by zero here.
            double progressPerItem = 90.0 / checkedItems.Count;
            double currentProgress = 0;

            await Task.Run(() =>
            {
                foreach (var item in checkedItems)
                {
                    // Cancellation is checked before each item, so a cancel made while one item is
                    // being deleted stops the run at the next item.
                    token.ThrowIfCancellationRequested();

                    // The worker thread cannot touch controls, so each UI update goes through
                    // Dispatcher.Invoke, which blocks until the UI thread has applied it.
                    Dispatcher.Invoke(() => _cleanProgressText.Text = LocalizedStrings.Format("Common_CleaningValue", item.Label));

                    if (!string.IsNullOrEmpty(item.DirectoryPath) && Directory.Exists(item.DirectoryPath))
                    {
                        // The three counters are locals captured by the lambda and passed by ref,
                        // so every recursive call adds to the same totals.
                        DeleteDirectoryContents(item.DirectoryPath, token, ref cleanedFiles, ref skippedFiles, ref totalCleanedBytes);
                    }

                    currentProgress += progressPerItem;
                    // The progress value is cut to an int, so fractional shares are dropped until
                    // the final 100.
                    Dispatcher.Invoke(() => _cleanProgress.Value = (int)currentProgress);
                }
            }, token);

            // Checked again after the loop: a cancel during the last item's deletion is swallowed
            // inside DeleteDirectoryContents, and the loop then ends without throwing.
            token.ThrowIfCancellationRequested();

            Dispatcher.Invoke(() =>
            {
                _cleanProgress.Value = 100;
                double freedMB = totalCleanedBytes / (1024.0 * 1024.0);
                if (freedMB >= 1024)
                    _cleanProgressText.Text = LocalizedStrings.Format("Common_CleanupCompletedFreeValueGB", freedMB / 1024);
                else
                    _cleanProgressText.Text = LocalizedStrings.Format("Common_CleanupCompletedFreeValueMB", freedMB);
            });

            // Gives the user time to read the completion text before the result dialog opens.
            await Task.Delay(1500);

            Dispatcher.Invoke(() =>
            {
                double freedMB = totalCleanedBytes / (1024.0 * 1024.0);
                string resultMsg = LocalizedStrings.Format("QQCleanPage_QQCacheCleaningCompletedValueFilesCleaned", cleanedFiles);
                
                if (freedMB >= 1024)
                {
                    resultMsg += LocalizedStrings.Format("Common_ATotalOfValueGBOfSpaceWasReleased", freedMB / 1024);
                }
                else
                {
                    resultMsg += LocalizedStrings.Format("Common_ATotalOfValueMBOfSpaceIsReleased", freedMB);
                }

                // Only files that failed with an access or IO error are counted as skipped; files
                // that fail with other errors appear in neither count.
                if (skippedFiles > 0)
                {
                    resultMsg += LocalizedStrings.Format("Common_ValueFilesCannotBeCleanedBecauseTheyAreOccupied", skippedFiles);
                }

                CustomDialogWindow.ShowDialog(LocalizedStrings.Get("Common_CleanResults"), resultMsg, DialogIcon.Info, false);
            });
        }

        /// <summary>
        /// Deletes every file under path and removes subdirectories that are empty afterwards, but
        /// keeps path itself. The ref counters add up across the recursion.
        /// </summary>
        private void DeleteDirectoryContents(string path, CancellationToken token, ref int cleanedFiles, ref int skippedFiles, ref long totalCleanedBytes)
        {
            try
            {
                if (!Directory.Exists(path)) return;

                foreach (var file in Directory.EnumerateFiles(path))
                {
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        var fileInfo = new FileInfo(file);
                        // The length is read before deletion, because it cannot be read
                        // afterwards. It is added to the total only if the delete succeeds.
                        long size = fileInfo.Length;
                        File.Delete(file);
                        totalCleanedBytes += size;
                        cleanedFiles++;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        skippedFiles++;
                    }
                    catch (IOException)
                    {
                        skippedFiles++;
                    }
                    catch { }
                }

                // A cancellation raised here is swallowed by the outer catch, as catch { } also
                // catches OperationCanceledException. Each level then returns, and the next
                // ThrowIfCancellationRequested in CleanQQCacheAsync rethrows it.
                foreach (var dir in Directory.EnumerateDirectories(path))
                {
                    token.ThrowIfCancellationRequested();
                    DeleteDirectoryContents(dir, token, ref cleanedFiles, ref skippedFiles, ref totalCleanedBytes);
                    try
                    {
                        // A subdirectory is removed only if its recursion left it empty; one that
                        // still holds skipped files stays in place.
                        if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
                        {
                            Directory.Delete(dir);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        private void CancelButton_Click(object? sender, RoutedEventArgs e)
        {
            // Only sets the cancel flag. The worker stops at its next
            // ThrowIfCancellationRequested, and CleanButton_Click then shows the canceled message
            // and rescans.
            _cancellationTokenSource?.Cancel();
        }

        #endregion
    }
}
