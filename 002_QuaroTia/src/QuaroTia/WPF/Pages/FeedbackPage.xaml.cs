/*
 * Runs a two-tab feedback page: a form that validates input, uploads chosen files, and posts one
 * feedback entry, and a list that fetches this machine's earlier entries. Both tabs key their data
 * on a machine identifier read through WMI, with registry and machine-name fallbacks, so submitted
 * records reappear in the list. Submitting uploads each attachment first and sends the returned
 * URLs with the form fields in a single JSON post. A successful submit resets the form and forces
 * the list to reload. Server responses are read loosely: several JSON shapes and key names are
 * accepted for upload URLs, record rows and error text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuaroTia.WPF.Resources;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Wpf.Ui.Controls;
using TextBox = System.Windows.Controls.TextBox;
using Button = System.Windows.Controls.Button;
using RadioButton = System.Windows.Controls.RadioButton;

namespace QuaroTia.WPF.Pages
{
    /// <summary>
    /// FeedbackPage.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackPage : UiPage
    {
        /// <summary>
        /// Applies only to image files; videos are limited only by the 50 MiB total. 10 * 1024 *
        /// 1024 = 10,485,760 bytes.
        /// </summary>
        private const long MaxImageSize = 10 * 1024 * 1024L;
        /// <summary>
        /// Sum over all selected attachments: 52,428,800 bytes. With two 20 MiB videos already
        /// chosen, a 15 MiB one gives 55 MiB and is rejected.
        /// </summary>
        private const long MaxTotalSize = 50 * 1024 * 1024L;
        private static readonly string ApiBaseUrl = Configuration.EditionConfig.Current.ApiBaseUrl;
        /// <summary>
        /// One shared client for every request on the page; the 60 second timeout also covers each
        /// attachment upload.
        /// </summary>
        private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(60) };
        /// <summary>
        /// Accepts exactly 11 digits, a leading 1 and then 3 to 9 as the second digit; used only
        /// when the phone entry is selected.
        /// </summary>
        private static readonly Regex PhoneRegex = new("^1[3-9]\\d{9}$", RegexOptions.Compiled);
        private static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp", ".svg"];
        private static readonly string[] VideoExtensions = [".mp4", ".mov", ".m4v", ".webm", ".ogg", ".avi"];
        /// <summary>
        /// Set from the Tag of the checked radio button; empty means no type has been chosen, which
        /// blocks submission.
        /// </summary>
        private string _feedbackType = string.Empty;
        /// <summary>
        /// Becomes true only after a successful load, so a failed load is retried the next time the
        /// records tab opens.
        /// </summary>
        private bool _recordsLoaded;

        public ObservableCollection<SelectedFeedbackFile> SelectedFiles { get; } = new();
        public ObservableCollection<FeedbackRecordItem> FeedbackRecords { get; } = new();

        public FeedbackPage()
        {
            InitializeComponent();
            DataContext = this;
            // Hides the contact placeholder once any text is typed and shows it again when the box
            // is emptied.
            ContactTextBox.TextChanged += (_, _) => ContactPlaceholder.Visibility = string.IsNullOrEmpty(ContactTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
            // The first SelectionChanged came before the contact box existed, so the placeholder gets
            // its text here.
            ContactTypeComboBox_SelectionChanged(ContactTypeComboBox, null!);
        }

        private void FeedbackTabButton_Click(object sender, RoutedEventArgs e)
        {
            ShowFeedbackForm();
        }

        private async void RecordTabButton_Click(object sender, RoutedEventArgs e)
        {
            await ShowFeedbackRecordsAsync();
        }

        /// <summary>
        /// Switches panels, marks the records tab as active through its Tag, and fetches records
        /// only if none are loaded yet or if forceReload is set.
        /// </summary>
        private async Task ShowFeedbackRecordsAsync(bool forceReload = false)
        {
            FeedbackFormPanel.Visibility = Visibility.Collapsed;
            FeedbackRecordPanel.Visibility = Visibility.Visible;
            FeedbackTabButton.Tag = null;
            RecordTabButton.Tag = "Active";
            if (forceReload)
                _recordsLoaded = false;
            if (!_recordsLoaded)
                await LoadRecordsAsync();
        }

        private void ShowFeedbackForm()
        {
            FeedbackFormPanel.Visibility = Visibility.Visible;
            FeedbackRecordPanel.Visibility = Visibility.Collapsed;
            FeedbackTabButton.Tag = "Active";
            RecordTabButton.Tag = null;
        }

        private void FeedbackType_Checked(object sender, RoutedEventArgs e)
        {
            // Only radio buttons with a string Tag change the type; the Tag value is what gets
            // sent to the server.
            if (sender is RadioButton { Tag: string type })
                _feedbackType = type;
        }

        private void FeedbackTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Named elements can still be null while InitializeComponent is running, because text
            // events may fire during XAML load.
            if (FeedbackPlaceholder == null || CharacterCountText == null)
                return;
            FeedbackPlaceholder.Visibility = string.IsNullOrEmpty(FeedbackTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
            // The count is the untrimmed text length, while submission trims the text.
            CharacterCountText.Text = $"{FeedbackTextBox.Text.Length} / 500";
        }

        private void ContactTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same init-time guard; the constructor calls this again once the controls exist.
            if (ContactTextBox == null || ContactPlaceholder == null)
                return;
            var type = GetContactType();
            // Index 2 is treated as the phone entry; it gets an 11-character limit and its own
            // placeholder, and every other entry gets 80 characters.
            var isPhone = ContactTypeComboBox.SelectedIndex == 2;
            ContactTextBox.MaxLength = isPhone ? 11 : 80;
            ContactPlaceholder.Text = isPhone ? LocalizedStrings.Get("FeedbackPage_PleaseEnterYour11DigitMobilePhoneNumberOptional") : LocalizedStrings.Format("FeedbackPage_PleaseEnterValueSoThatWeCanContactYouOptional", type);
        }

        private async void AddAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = LocalizedStrings.Get("FeedbackPage_SelectFeedbackAttachment"),
                Filter = LocalizedStrings.Get("FeedbackPage_PictureOrVideoPngJpgJpegGifWebpBmpSvgMp4MovM4vWebmOggAviAllFiles"),
                Multiselect = true,
                CheckFileExists = true
            };
            if (dialog.ShowDialog() != true)
                return;

            // Files are checked in dialog order. Rejected ones show a warning and are skipped, and
            // the loop stops once three files are held, so extra picks are dropped without a
            // message.
            foreach (var path in dialog.FileNames)
            {
                if (SelectedFiles.Count >= 3)
                    break;
                var file = new FileInfo(path);
                var extension = file.Extension.ToLowerInvariant();
                if (!ImageExtensions.Contains(extension) && !VideoExtensions.Contains(extension))
                {
                    await ShowFormMessageAsync(LocalizedStrings.Format("FeedbackPage_ValueIsNotAPictureOrVideoAndCannotBeUploaded", file.Name), SnackbarType.Warning);
                    continue;
                }
                // Extension decides the kind: only known image extensions face the 10 MiB limit.
                if (ImageExtensions.Contains(extension) && file.Length > MaxImageSize)
                {
                    await ShowFormMessageAsync(LocalizedStrings.Format("FeedbackPage_ValueExceeds10MAndCannotBeUploaded", file.Name), SnackbarType.Warning);
                    continue;
                }
                var currentSize = SelectedFiles.Sum(item => item.Size);
                if (currentSize + file.Length > MaxTotalSize)
                {
                    await ShowFormMessageAsync(LocalizedStrings.Get("FeedbackPage_TheTotalSizeOfAttachmentsCannotExceed50M"), SnackbarType.Warning);
                    continue;
                }
                // A path already in the list, compared ignoring case, is skipped without a
                // warning.
                if (SelectedFiles.All(item => !string.Equals(item.FullPath, path, StringComparison.OrdinalIgnoreCase)))
                    SelectedFiles.Add(new SelectedFeedbackFile(file.Name, file.FullName, file.Length));
            }
            // Disables adding at three files; RemoveFileButton_Click enables it again.
            AddAttachmentButton.IsEnabled = SelectedFiles.Count < 3;
        }

        private void RemoveFileButton_Click(object sender, RoutedEventArgs e)
        {
            // The Tag carries the record itself; records compare by value, so the first equal
            // entry is removed.
            if (sender is Button { Tag: SelectedFeedbackFile file })
                SelectedFiles.Remove(file);
            // Any removal leaves fewer than three files, so adding is always allowed again.
            AddAttachmentButton.IsEnabled = true;
        }

        private async void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            var feedback = FeedbackTextBox.Text.Trim();
            var contactType = GetContactType();
            var contact = ContactTextBox.Text.Trim();
            // Checks run in order (type, description, phone format) and stop at the first failure;
            // an empty phone field passes.
            if (string.IsNullOrEmpty(_feedbackType))
            {
                await ShowFormMessageAsync(LocalizedStrings.Get("FeedbackPage_PleaseSelectFeedbackType"), SnackbarType.Warning);
                return;
            }
            if (string.IsNullOrEmpty(feedback))
            {
                await ShowFormMessageAsync(LocalizedStrings.Get("FeedbackPage_PleaseFillInTheFeedbackDescription"), SnackbarType.Warning);
                return;
            }
            if (ContactTypeComboBox.SelectedIndex == 2 && contact.Length > 0 && !PhoneRegex.IsMatch(contact))
            {
                await ShowFormMessageAsync(LocalizedStrings.Get("FeedbackPage_PleaseEnterTheCorrect11DigitMobilePhoneNumber"), SnackbarType.Warning);
                return;
            }

            // Disabled for the whole operation so a second click cannot start a parallel
            // submission; finally restores it on every path.
            SubmitButton.IsEnabled = false;
            SubmitButton.Content = LocalizedStrings.Get("FeedbackPage_Submitting");
            try
            {
                var attachmentUrls = new List<string>();
                // Uploads run one at a time in list order; if any upload throws, the feedback is
                // never posted and the form keeps its contents.
                foreach (var file in SelectedFiles)
                    attachmentUrls.Add(await UploadFileAsync(file.FullPath));

                // Attachment URLs are joined with commas into one string, userId is always empty,
                // and systemLog is 1 only when the log box is checked.
                var payload = new
                {
                    attachment = string.Join(',', attachmentUrls),
                    contact,
                    contactType,
                    feedback,
                    feedbackType = _feedbackType,
                    userId = string.Empty,
                    snCode = GetSerialNumber(),
                    systemLog = UploadLogCheckBox.IsChecked == true ? 1 : 0
                };
                using var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
                using var response = await HttpClient.PostAsync($"{ApiBaseUrl}/feedback", content);
                // Throws on a non-success status, which sends control to the catch block with the
                // server's message where one exists.
                await EnsureSuccessAsync(response);

                FeedbackTextBox.Clear();
                ContactTextBox.Clear();
                SelectedFiles.Clear();
                AddAttachmentButton.IsEnabled = true;
                // Radio buttons are found by walking the visual tree, because clearing
                // _feedbackType alone would leave them shown as checked. The contact type
                // selection is not reset.
                foreach (var radio in FindVisualChildren<RadioButton>(this).Where(r => r.GroupName == "FeedbackType"))
                    radio.IsChecked = false;
                _feedbackType = string.Empty;
                await ShowFormMessageAsync(LocalizedStrings.Get("FeedbackPage_FeedbackSubmittedSuccessfullyThankYouForYourSuggestions"), SnackbarType.Success);
                // Forces a reload so the new entry appears, and switches to the records tab.
                await ShowFeedbackRecordsAsync(true);
            }
            catch (Exception ex)
            {
                LogError("Failed to submit feedback", ex);
                // Shows the exception text directly, falling back to a generic localized message
                // only when that text is blank.
                await ShowFormMessageAsync(string.IsNullOrWhiteSpace(ex.Message) ? LocalizedStrings.Get("FeedbackPage_FeedbackSubmissionFailedPleaseTryAgainLater") : ex.Message, SnackbarType.Error);
            }
            finally
            {
                SubmitButton.IsEnabled = true;
                SubmitButton.Content = LocalizedStrings.Get("FeedbackPage_SubmitFeedback");
            }
        }

        /// <summary>
        /// Posts the file as multipart form data under the field name "file" and returns the URL
        /// the server reports for it.
        /// </summary>
        private static async Task<string> UploadFileAsync(string path)
        {
            await using var stream = File.OpenRead(path);
            using var form = new MultipartFormDataContent();
            using var fileContent = new StreamContent(stream);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(fileContent, "file", Path.GetFileName(path));
            using var response = await HttpClient.PostAsync($"{ApiBaseUrl}/feedback/upload", form);
            var content = await EnsureSuccessAsync(response);
            var json = ParseJson(content);
            // Uses the "data" member when the top level is an object that has one, otherwise the
            // whole response.
            var data = (json as JObject)?["data"] ?? json;
            // A bare string is taken as the URL; an object is searched for the first non-blank
            // value among these keys, in the order listed.
            var url = data?.Type == JTokenType.String ? data.Value<string>() : FirstString(data, "url", "fileUrl", "fileURL", "link", "path", "src", "fullPath", "fileName");
            // A missing or unparsable body also ends here, because ParseJson and FirstString both
            // yield null.
            if (string.IsNullOrWhiteSpace(url))
                throw new InvalidOperationException(LocalizedStrings.Format("FeedbackPage_FileUploadedButNoUrlReturned", Path.GetFileName(path)));
            return url;
        }

        private async Task LoadRecordsAsync()
        {
            SetRecordLoadingState();
            try
            {
                var snCode = Uri.EscapeDataString(GetSerialNumber());
                // Fetches only the first 50 records for this machine's identifier, which is
                // escaped for the query string.
                using var response = await HttpClient.GetAsync($"{ApiBaseUrl}/feedback/list?pageNum=1&pageSize=50&snCode={snCode}");
                var content = await EnsureSuccessAsync(response);
                var json = ParseJson(content);
                var data = (json as JObject)?["data"] ?? json;
                var obj = data as JObject;
                // Accepts rows as a top-level or "data" array, or under "rows", "records" or
                // "list" inside data; any other shape yields an empty list.
                var rows = data as JArray ?? obj?["rows"] as JArray ?? obj?["records"] as JArray ?? obj?["list"] as JArray ?? new JArray();
                FeedbackRecords.Clear();
                // Non-object rows are skipped.
                foreach (var item in rows.OfType<JObject>())
                    FeedbackRecords.Add(FeedbackRecordItem.FromJson(item));
                _recordsLoaded = true;
                if (FeedbackRecords.Count == 0)
                    SetRecordEmptyState();
                else
                {
                    RecordStatePanel.Visibility = Visibility.Collapsed;
                    RecordListScrollViewer.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to load feedback records", ex);
                SetRecordErrorState(string.IsNullOrWhiteSpace(ex.Message) ? LocalizedStrings.Get("FeedbackPage_FeedbackRecordLoadingFailedPleaseTryAgainLater") : ex.Message);
            }
        }

        private async void ReloadRecordsButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadRecordsAsync();
        }

        private void AttachmentPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an absolute URL in the button's Tag opens the preview; anything else is
            // ignored.
            if (sender is not Button { Tag: string url } || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return;

            PreviewOverlay.Visibility = Visibility.Visible;
            // The choice between video and image is made from the URL's extension alone.
            if (IsVideo(url))
            {
                PreviewImage.Visibility = Visibility.Collapsed;
                PreviewVideo.Visibility = Visibility.Visible;
                PreviewVideo.Source = uri;
                PreviewVideo.Play();
            }
            else
            {
                PreviewVideo.Visibility = Visibility.Collapsed;
                PreviewImage.Visibility = Visibility.Visible;
                PreviewImage.Source = new BitmapImage(uri);
            }
        }

        private void ClosePreviewButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePreview();
        }

        private void PreviewOverlay_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only clicks on the backdrop itself close the preview; clicks on the image or video
            // have a different OriginalSource.
            if (e.OriginalSource == PreviewOverlay)
                ClosePreview();
        }

        private void ClosePreview()
        {
            // Stopping and clearing both sources ends playback and drops the loaded media before
            // the overlay is hidden.
            PreviewVideo.Stop();
            PreviewVideo.Source = null;
            PreviewImage.Source = null;
            PreviewOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the spinner and hides the list, the hint and the reload button while a request is
        /// in flight.
        /// </summary>
        private void SetRecordLoadingState()
        {
            RecordListScrollViewer.Visibility = Visibility.Collapsed;
            RecordStatePanel.Visibility = Visibility.Visible;
            RecordProgress.Visibility = Visibility.Visible;
            RecordStateIcon.Visibility = Visibility.Collapsed;
            RecordStateTitle.Text = LocalizedStrings.Get("FeedbackPage_LoadingFeedbackRecords");
            RecordStateHint.Visibility = Visibility.Collapsed;
            ReloadRecordsButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Leaves the state panel visible from the loading state and swaps the spinner for the
        /// empty icon and hint.
        /// </summary>
        private void SetRecordEmptyState()
        {
            RecordProgress.Visibility = Visibility.Collapsed;
            RecordStateIcon.Visibility = Visibility.Visible;
            RecordStateTitle.Text = LocalizedStrings.Get("FeedbackPage_ThereIsNoFeedbackRecordYet");
            RecordStateHint.Text = LocalizedStrings.Get("FeedbackPage_IfYouNeedHelpSwitchToIWantFeedbackToSendFeedback");
            RecordStateHint.Visibility = Visibility.Visible;
            ReloadRecordsButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the reload button so the user can call LoadRecordsAsync again.
        /// </summary>
        private void SetRecordErrorState(string message)
        {
            RecordProgress.Visibility = Visibility.Collapsed;
            RecordStateIcon.Visibility = Visibility.Collapsed;
            RecordStateTitle.Text = message;
            RecordStateHint.Visibility = Visibility.Collapsed;
            ReloadRecordsButton.Visibility = Visibility.Visible;
        }

        private static Task ShowFormMessageAsync(string message, SnackbarType type)
        {
            return Utils.SnackbarHelper.ShowAsync(message, type: type);
        }

        /// <summary>
        /// Returns the displayed text of the selected item, which is also what is sent as
        /// contactType; a fixed default is used when nothing is selected.
        /// </summary>
        private string GetContactType() => (ContactTypeComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "QQ";

        /// <summary>
        /// Reads the body before checking the status, so failure messages can use the server's
        /// "msg" or "message" field. On success the raw body is returned and any status field
        /// inside it is not checked.
        /// </summary>
        private static async Task<string> EnsureSuccessAsync(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
                return content;
            // Falls back to a localized message that includes the numeric HTTP status, such as
            // 500.
            throw new HttpRequestException(FirstString(ParseJson(content), "msg", "message") ?? LocalizedStrings.Format("FeedbackPage_RequestFailedHttp", (int)response.StatusCode));
        }

        /// <summary>
        /// Returns null instead of throwing for text that is not JSON, such as an HTML error page.
        /// </summary>
        private static JToken? ParseJson(string value)
        {
            try
            {
                return JToken.Parse(value);
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first non-blank value among the names in the order given, or null when the
        /// token is not an object or no name matches.
        /// </summary>
        private static string? FirstString(JToken? token, params string[] names)
        {
            if (token is not JObject)
                return null;
            foreach (var name in names)
            {
                var value = token[name]?.Value<string>();
                if (!string.IsNullOrWhiteSpace(value))
                    return value;
            }
            return null;
        }

        /// <summary>
        /// Tries the BIOS serial and then the product identifying number, returning the first
        /// non-blank value found. WMI errors are logged and fall through to the registry value.
        /// </summary>
        private static string GetSerialNumber()
        {
            try
            {
                foreach (var query in new[] { ("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber"), ("SELECT IdentifyingNumber FROM Win32_ComputerSystemProduct", "IdentifyingNumber") })
                {
                    using var searcher = new ManagementObjectSearcher(query.Item1);
                    using var results = searcher.Get();
                    foreach (var item in results)
                    {
                        using (item)
                        {
                            var value = item[query.Item2]?.ToString()?.Trim();
                            if (!string.IsNullOrWhiteSpace(value))
                                return value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to get serial number", ex);
            }
            // Without a serial the Windows installation's own id keeps this machine's records apart.
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string ?? Environment.MachineName;
        }

        /// <summary>
        /// Drops any query or fragment before reading the extension, so a path ending in ".MP4?x=1"
        /// counts as video; the match ignores case.
        /// </summary>
        private static bool IsVideo(string value)
        {
            var clean = value.Split(['?', '#'])[0];
            return VideoExtensions.Contains(Path.GetExtension(clean), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Relative paths are resolved against ApiBaseUrl using standard Uri rules: when the base
        /// does not end in a slash, its last path segment is replaced instead of extended.
        /// </summary>
        private static string MakeAbsoluteUrl(string value)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) ? uri.ToString() : new Uri(new Uri(ApiBaseUrl), value).ToString();
        }

        /// <summary>
        /// Depth-first and lazy: each match is yielded before its own descendants, and the tree is
        /// walked only as the caller enumerates.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject root) where T : DependencyObject
        {
            for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
            {
                var child = VisualTreeHelper.GetChild(root, index);
                if (child is T match)
                    yield return match;
                foreach (var descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Writes only when trace logging is enabled; otherwise errors are dropped without a trace.
        /// </summary>
        private static void LogError(string message, Exception exception)
        {
            if (QuaroTia.Lib.Utils.Log.Instance.IsTraceEnabled)
                QuaroTia.Lib.Utils.Log.Instance.Trace($"{message}", exception);
        }

        /// <summary>
        /// Size is the file length in bytes taken at selection time and used for the 50 MiB total
        /// check.
        /// </summary>
        public sealed record SelectedFeedbackFile(string Name, string FullPath, long Size);

        /// <summary>
        /// Display-ready view of one server record; every field is formatted once in FromJson and
        /// bound as plain strings.
        /// </summary>
        public sealed class FeedbackRecordItem
        {
            public string FeedbackType { get; init; } = LocalizedStrings.Get("FeedbackPage_ProblemFeedback");
            public string Feedback { get; init; } = string.Empty;
            public string DisplayTime { get; init; } = string.Empty;
            public string ContactDisplay { get; init; } = string.Empty;
            public string SnDisplay { get; init; } = string.Empty;
            public List<FeedbackAttachmentItem> Attachments { get; init; } = new();
            /// <summary>
            /// Hides the contact line when FromJson left ContactDisplay empty.
            /// </summary>
            public Visibility ContactVisibility => string.IsNullOrWhiteSpace(ContactDisplay) ? Visibility.Collapsed : Visibility.Visible;

            /// <summary>
            /// Missing fields fall back to empty text. Contact is shown only when both type and
            /// value are non-blank, joined with a full-width colon.
            /// </summary>
            public static FeedbackRecordItem FromJson(JObject value)
            {
                var contactType = value.Value<string>("contactType");
                var contact = value.Value<string>("contact");
                var snCode = value.Value<string>("snCode");
                return new FeedbackRecordItem
                {
                    FeedbackType = LocalizeFeedbackType(value.Value<string>("feedbackType")),
                    Feedback = value.Value<string>("feedback") ?? string.Empty,
                    DisplayTime = FormatDate(value.Value<string>("createTime")),
                    ContactDisplay = string.IsNullOrWhiteSpace(contactType) || string.IsNullOrWhiteSpace(contact) ? string.Empty : $"{LocalizeContactType(contactType)}：{contact}",
                    SnDisplay = string.IsNullOrWhiteSpace(snCode) ? string.Empty : $"SN：{snCode}",
                    Attachments = ParseAttachments(value["attachment"])
                };
            }

            /// <summary>
            /// Maps the server's stored type names to localized labels. Empty or null falls back to
            /// the problem-feedback label, and unknown values pass through unchanged.
            /// </summary>
            private static string LocalizeFeedbackType(string? value) =>
                value switch
                {
                    "问题反馈" or "" or null => LocalizedStrings.Get("FeedbackPage_ProblemFeedback"),
                    "设备状态" => LocalizedStrings.Get("Common_DeviceStatus"),
                    "安全防护" => LocalizedStrings.Get("Common_SecurityProtection"),
                    "空间清理" => LocalizedStrings.Get("Common_SpaceClearing"),
                    "原厂驱动" => LocalizedStrings.Get("FeedbackPage_OriginalDriver"),
                    "功能建议" => LocalizedStrings.Get("FeedbackPage_FeatureSuggestions"),
                    "其他" => LocalizedStrings.Get("FeedbackPage_Other"),
                    _ => value
                };

            /// <summary>
            /// Known contact type names become localized labels; any other value, including ones
            /// sent from this form's combo box text, is shown as is.
            /// </summary>
            private static string LocalizeContactType(string value) =>
                value switch
                {
                    "微信" => LocalizedStrings.Get("FeedbackPage_WeChat"),
                    "手机" => LocalizedStrings.Get("FeedbackPage_CellPhone"),
                    "邮箱" => LocalizedStrings.Get("FeedbackPage_Mail"),
                    _ => value
                };

            /// <summary>
            /// Accepts three shapes: a JSON array of strings or URL objects, a string holding such
            /// an array, or a comma-separated string. Any other token gives an empty list.
            /// </summary>
            private static List<FeedbackAttachmentItem> ParseAttachments(JToken? value)
            {
                IEnumerable<string> urls = Array.Empty<string>();
                if (value is JArray array)
                    urls = array.Select(item => item.Type == JTokenType.String ? item.Value<string>() : FirstString(item, "url", "fileUrl", "link", "path"))
                        .OfType<string>();
                else if (value?.Type == JTokenType.String)
                {
                    var raw = value.Value<string>()?.Trim() ?? string.Empty;
                    try
                    {
                        urls = JArray.Parse(raw).Select(item => item.Type == JTokenType.String ? item.Value<string>() : FirstString(item, "url", "fileUrl", "link", "path"))
                            .OfType<string>();
                    }
                    catch (JsonReaderException)
                    {
                        // A string that is not a JSON array is split on commas with entries
                        // trimmed, so "a.png, b.mp4" gives two items.
                        urls = raw.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    }
                }
                // Blank entries are dropped. Each URL is made absolute, but the video check runs
                // on the original value.
                return urls.Where(url => !string.IsNullOrWhiteSpace(url))
                    .Select(url => new FeedbackAttachmentItem(MakeAbsoluteUrl(url), IsVideo(url)))
                    .ToList();
            }

            /// <summary>
            /// Parses with the current culture, treating the value as local time, and reformats it
            /// with the month and day unpadded and a 24-hour clock. Unparsable text is returned
            /// unchanged.
            /// </summary>
            private static string FormatDate(string? value)
            {
                if (string.IsNullOrWhiteSpace(value))
                    return string.Empty;
                return DateTime.TryParse(value, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var date)
                    ? date.ToString("yyyy/M/d HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
                    : value;
            }
        }

        /// <summary>
        /// Bound per attachment in the record list; Url feeds the preview button and ImageSource
        /// the thumbnail.
        /// </summary>
        public sealed class FeedbackAttachmentItem
        {
            public string Url { get; }
            public BitmapImage? ImageSource { get; }
            public Visibility VideoVisibility { get; }

            public FeedbackAttachmentItem(string url, bool isVideo)
            {
                Url = url;
                VideoVisibility = isVideo ? Visibility.Visible : Visibility.Collapsed;
                // Only non-video absolute URLs get a thumbnail image; videos and relative URLs
                // leave ImageSource null.
                if (!isVideo && Uri.TryCreate(url, UriKind.Absolute, out var uri))
                    ImageSource = new BitmapImage(uri);
            }
        }
    }
}
