/*
 * Backs a WPF page where the user writes a support request. The constructor fills a presenter from
 * the startup parameters and makes it the page's data context, then starts background tasks that
 * poll temporary files for the user's email, a list of files to zip and attach, and a count of
 * modules awaiting update. Those workers write into the shared presenter and its attached-file
 * list, and they send grid refreshes and button state back to the UI thread through
 * Dispatcher.BeginInvoke. Removing a file or cancelling sets flags on zip tasks so that running
 * archiving stops. Sending checks the email and message before it runs the request behind a
 * progress dialog.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using SendSupportMessage.Controller;
using SendSupportMessage.Model;
using SendSupportMessage.Model.Presenters;
using SendSupportMessage.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessage.View.ParentPages
{
    public partial class DefaultRequest : Page
    {
        #region ---------------------------Members-------------------------
        /// <summary>
        /// Counts the operations that asked the loading bar to show. The bar hides only when this
        /// count falls below 1, so each Visible call must be paired with a Hidden call.
        /// </summary>
        private int workingProcesses = 0;
        /// <summary>
        /// GetModulesToUpdateCount sets this when the reported count is positive. It is read when
        /// the loading bar hides, to decide whether to reveal the updater text.
        /// </summary>
        private bool updateRequired = false;
        /// <summary>
        /// Public and shared with the background tasks, which assign the email and add attached
        /// files to it while the page is shown.
        /// </summary>
        public SupportRequestPresenter SupportRequestPresener = new SupportRequestPresenter();
        private readonly MainWindow MainWindow;
        /// <summary>
        /// When true, TbMessage_TextChanged returns early, so typing never switches message
        /// validation on.
        /// </summary>
        private bool ForceDisableMsgValidation;
        /// <summary>
        /// Throttles zip progress refreshes. It is shared by every zip task, so a progress event
        /// from any archive is measured against the last refresh made for any file.
        /// </summary>
        private DateTime lastRefreshTime = DateTime.Now;
        #endregion
        #region ---------------------------Links-------------------------
        /// <summary>
        /// Help links returned by GetBugReportBestPracticeLink, which picks one according to the
        /// application's language flag.
        /// </summary>
        private const string BugReportBestPracticeRus = "https://docs-ru.example/cam/18/20045.html";
        private const string BugReportBestPracticeEng = "https://docs-en.example/cam/1/en/20045.html";
        #endregion

        #region ---------------------------Constructors-------------------------
        public DefaultRequest(InputParameters inputParameters, MainWindow mainWindow)
        {
            InitializeComponent();

            // FillFields assigns AttachedFilesGrid.ItemsSource, so it needs the controls that
            // InitializeComponent has already created.
            FillFields(inputParameters);

            MainWindow = mainWindow;
            // Bindings on the page read from the presenter that FillFields has just populated.
            DataContext = SupportRequestPresener;

            // The email file is read only when the parameters supplied no email. The read runs on
            // a thread-pool task, so its polling sleeps do not block the constructor.
            if (SupportRequestPresener.Email == null || SupportRequestPresener.Email.Length == 0)
            {
                if (inputParameters.UserEmailFileName != null && inputParameters.UserEmailFileName.Length > 0)
                {
                    // The wrapped lambda returns as soon as the task is queued. Work inside
                    // GetUserEmail then runs on another thread, outside this call.
                    App.ExceptError(() =>
                    {
                        Task.Factory.StartNew(() =>
                        {
                            GetUserEmail(inputParameters.UserEmailFileName);
                        });
                    });
                }
            }

            // Zip-and-attach polling runs in the background. ReadZipAndAttachFileList blocks the
            // send button until all archives are written.
            if (inputParameters.ZipAndAttachFileListFileName != null && inputParameters.ZipAndAttachFileListFileName.Length > 0)
            {
                App.ExceptError(() =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        GetZipAndAttachFileList(inputParameters.ZipAndAttachFileListFileName);
                    });
                });
            }

            // The update check starts only when both file names are non-empty and the updater
            // executable exists on disk. The stored path is what RunUpdater_Click launches later.
            if (inputParameters.CheckUpdatesFileName != null && inputParameters.CheckUpdatesFileName.Length > 0 &&
                inputParameters.UpdaterExeFileName != null && inputParameters.UpdaterExeFileName.Length > 0 && File.Exists(inputParameters.UpdaterExeFileName))
            {
                SupportRequestPresener.UpdaterExeFileName = inputParameters.UpdaterExeFileName;
                App.ExceptError(() =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        GetModulesToUpdateCount(inputParameters.CheckUpdatesFileName);
                    });
                });
            }

            ForceDisableMsgValidation = inputParameters.DisableMessageValidation;
            // Picks the watermark text according to whether message limits are disabled.
            // Validation itself is governed separately by ForceDisableMsgValidation.
            if (inputParameters.DisableMessageLimits)
            {
                TextBoxHelper.SetWatermark(TbMessage, Strings.TbMessageNotLimitsWatermark);
            }
            else
            {
                TextBoxHelper.SetWatermark(TbMessage, Strings.TbMessageWatermark);
            }
        }

        /// <summary>
        /// Polls up to 5 times at 1-second intervals, so the file has about 5 seconds to appear.
        /// The first successful read sets the email on this presenter and on the machine request
        /// page's presenter, raises a refresh on each and stops. If the file never appears, both
        /// emails stay unchanged.
        /// </summary>
        private void GetUserEmail(string fileWithUserEmail)
        {
            var repeatFileReadCount = 5;
            var sleepTimeSeconds = 1;

            for (int i = 0; i < repeatFileReadCount; i++)
            {
                var fileContent = ReadTempFileContent(fileWithUserEmail);
                if (fileContent != null)
                {
                    // The content is lowercased first, so the suffix check ignores case. The
                    // result goes into an application-wide flag.
                    App.IsUserLoggedInEmailFromCAMDomain = fileContent.ToLower().EndsWith("@camvendor.example");
                    SupportRequestPresener.Email = fileContent;
                    SupportRequestPresener.RaiseRefreshed();
                    MainWindow.MachineRequestPage.PostprocessorRequestPresenter.Email = fileContent;
                    MainWindow.MachineRequestPage.PostprocessorRequestPresenter.RaiseRefreshed();
                    break;
                }
                Thread.Sleep(TimeSpan.FromSeconds(sleepTimeSeconds));
            }
        }

        /// <summary>
        /// Returns null when the file is absent, which the polling loops treat as "try again".
        /// Otherwise it returns the trimmed UTF-8 text and deletes the file, but deletion happens
        /// only if the file lies inside the system temp folder.
        /// </summary>
        private string ReadTempFileContent(string tempFileName)
        {
            string fileContent = null;
            Logger.Log("Try to read content from file " + tempFileName, LogMessageLevel.Info);
            if (File.Exists(tempFileName))
            {
                fileContent = File.ReadAllText(tempFileName, Encoding.UTF8).Trim();

                DeleteFileInTempFolder(tempFileName);
            }
            return fileContent;
        }
        #endregion

        /// <summary>
        /// Handles each SaveProgress event of one archive. Setting e.Cancel stops the save once the
        /// task's Cancelled flag is set by BtnRemove_Click or StopCurrentArchiving. Refreshes are
        /// throttled to one per 500 ms, and completion always refreshes. Example: with the last
        /// refresh at t=0 and events every 100 ms, the next refresh comes on the first event after
        /// 500 ms.
        /// </summary>
        private void ZipProgress(object sender, Ionic.Zip.SaveProgressEventArgs e, AttachedFile attachedFile)
        {
            if (attachedFile.InputUploadingTask.ZipAndAttachFile.Cancelled)
            {
                e.Cancel = true;
            }
            if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_Completed)
            {
                attachedFile.InputUploadingTask.Completed = true;
            }

            if (lastRefreshTime.AddMilliseconds(500) < DateTime.Now || attachedFile.InputUploadingTask.Completed)
            {
                lastRefreshTime = DateTime.Now;
                attachedFile.UpdateFileSizeAndStatus();
            }
        }

        /// <summary>
        /// Marks the task as failed and raises a refresh so the row shows the error. The failure is
        /// logged at Info level.
        /// </summary>
        private void ZipError(object sender, Ionic.Zip.ZipErrorEventArgs e, AttachedFile attachedFile)
        {
            attachedFile.InputUploadingTask.Error = true;
            attachedFile.RaiseRefreshed();

            Logger.Log("Zipping progress error: " + e.ArchiveName + ": " + e.ToString(), LogMessageLevel.Info);
        }

        /// <summary>
        /// Polls up to 5 times, 1 second apart, for the list file. The first content found is
        /// processed on this same background thread.
        /// </summary>
        private void GetZipAndAttachFileList(string zipAndAttachFileListFileName)
        {
            Logger.Log("GetZipAndAttachFileList: start", LogMessageLevel.Info);

            var repeatFileReadCount = 5;
            var sleepTimeSeconds = 1;

            for (var i = 0; i < repeatFileReadCount; i++)
            {
                Logger.Log("Try to read attachment file list from file " + zipAndAttachFileListFileName, LogMessageLevel.Info);
                var fileContent = ReadTempFileContent(zipAndAttachFileListFileName);
                if (fileContent != null)
                {
                    ReadZipAndAttachFileList(fileContent);
                    break;
                }
                Thread.Sleep(TimeSpan.FromSeconds(sleepTimeSeconds));
            }
        }

        /// <summary>
        /// Blocks sending for the whole run. It adds the zip-and-attach entries first, then the
        /// plain attach entries, which differ only in the two flags given to InputUploadingTask. It
        /// then writes the archives one at a time, and unlocks the send button at the end even when
        /// the JSON could not be read.
        /// </summary>
        private void ReadZipAndAttachFileList(string fileContent)
        {
            Dispatcher.BeginInvoke(new Action(() => { BlockBtnSend(); }), null);
            // Null when the JSON is invalid. In that case nothing is added, but the send button is
            // still unlocked.
            var zipAndAttachFileList = GetInputZipAndAttachFileList(fileContent);
            if (zipAndAttachFileList != null)
            {
                foreach (var task in zipAndAttachFileList.ZipAndAttachFileList)
                {
                    var attachedFile = new AttachedFile(new InputUploadingTask(task, true, false));
                    SupportRequestPresener.AttachedFilesList.Add(attachedFile);
                }
                foreach (var task in zipAndAttachFileList.AttachFileList)
                {
                    var attachedFile = new AttachedFile(new InputUploadingTask(task, false, true));
                    SupportRequestPresener.AttachedFilesList.Add(attachedFile);
                }
                Dispatcher.BeginInvoke(new Action(() => { AttachedFilesGrid.Items.Refresh(); }), null);
                // Iterates over a copy of the list, so an item removed by BtnRemove_Click during
                // zipping is still visited. Its Cancelled flag makes ZipProgress abort that save.
                foreach (var fileToZipPresenter in SupportRequestPresener.AttachedFilesList.ToList())
                {
                    // A new UTF-8 ZipFile is created for every entry. Entries without a
                    // ZipAndAttachFile, such as plain attachments and files from the startup
                    // parameters, only create and dispose an empty instance.
                    using (var zipFile = new Ionic.Zip.ZipFile(Encoding.UTF8))
                    {
                        var task = fileToZipPresenter.InputUploadingTask.ZipAndAttachFile;
                        if (task != null)
                        {
                            try
                            {
                                // The handlers capture this row's AttachedFile, so progress and
                                // errors update the matching grid row.
                                zipFile.SaveProgress += (s, e) => ZipProgress(s, e, fileToZipPresenter);
                                zipFile.ZipError += (s,e) => ZipError(s, e, fileToZipPresenter);
                                // Each content item is added on its own. If one fails, for example
                                // because its path is missing, the failure is logged and the
                                // remaining items are still added.
                                foreach (var zipContent in task.content)
                                {
                                    try
                                    {
                                        // The type is compared case-insensitively. Values other
                                        // than "file" and "folder" are skipped silently.
                                        if (zipContent.Type.ToLower().Equals("file"))
                                        {
                                            // An empty archive directory places the file at the
                                            // archive root.
                                            zipFile.AddFile(zipContent.Filename, "");
                                        }
                                        else if (zipContent.Type.ToLower().Equals("folder"))
                                        {
                                            if (zipContent.ExtFilter != null && zipContent.ExtFilter.Length > 0)
                                            {
                                                // Example: ExtFilter "log" selects "*.log" under the
                                                // folder in Filename, recursing into subfolders, and
                                                // stores the matches at the archive root.
                                                zipFile.AddSelectedFiles("*." + zipContent.ExtFilter, zipContent.Filename, "", true);
                                            }
                                            else
                                            {
                                                // Without a filter, the whole directory is added.
                                                zipFile.AddDirectory(zipContent.Filename);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Log("GetZipAndAttachFileList: zip '" + task.ZipFilePath + "' error: " + ex.Message, LogMessageLevel.Info);
                                    }
                                }
                                // File.Create overwrites any existing file at ZipFilePath.
                                using (var fileStream = File.Create(task.ZipFilePath))
                                {
                                    zipFile.Save(fileStream);
                                }

                                // Cancelled may be set by another thread while Save runs.
                                // DeleteFileInTempFolder removes the archive only if its path lies
                                // in the temp folder.
                                if (task.Cancelled)
                                {
                                    // Если отменена архивация, значит основного файла нет и надо удалить архив, который создавался в Temp.
                                    DeleteFileInTempFolder(task.ZipFilePath);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches failures in File.Create and Save and logs them. The loop
                                // then continues with the next attached file.
                                Logger.Log("GetZipAndAttachFileList: zipFile.Save '" + task.ZipFilePath + "' error: " + ex.Message, LogMessageLevel.Info);
                            }
                        }
                    }
                }
            }
            Dispatcher.BeginInvoke(new Action(() => { UnlockBtnSend(); }), null);
        }

        /// <summary>
        /// Polls up to 5 times for a JSON attachment list and merges its entries into the
        /// presenter. If the list is not yet Completed, it waits 1 second and then keeps polling
        /// through UpdateUploadingTaskList. The send button stays blocked for all of this, which
        /// can last roughly 5 minutes.
        /// </summary>
        private void GetUploadingTaskList(string attachmentFileListFileName)
        {
            Logger.Log("GetUploadingTaskList: start", LogMessageLevel.Info);
            Dispatcher.BeginInvoke(new Action(() => { BlockBtnSend(); }), null);

            var repeatFileReadCount = 5;
            var sleepTimeSeconds = 1;

            for (var i = 0; i < repeatFileReadCount; i++)
            {
                var inputAttachmentFileList = ReadInputAttachmentFileList(attachmentFileListFileName);
                if (inputAttachmentFileList != null)
                {
                    UpdateAttachedFilesInSupportRequestPresener(inputAttachmentFileList.AttachedFileList);
                    if (!inputAttachmentFileList.Completed)
                    {
                        Logger.Log("GetUploadingTaskList: waiting 1 second", LogMessageLevel.Info);
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                        // Blocks this thread until the writer reports Completed or 300 polls have
                        // passed.
                        UpdateUploadingTaskList(attachmentFileListFileName);
                    }

                    // The file is deleted only after its final state has been read. Deleting it
                    // earlier would make the polling in UpdateUploadingTaskList find nothing.
                    DeleteFileInTempFolder(attachmentFileListFileName);
                    break;
                }

                Thread.Sleep(TimeSpan.FromSeconds(sleepTimeSeconds));
            }

            Dispatcher.BeginInvoke(new Action(() => { UnlockBtnSend(); }), null);
        }

        /// <summary>
        /// Re-reads the same file up to 300 times, 1 second apart, about 5 minutes in all, without
        /// deleting it between reads, so progress written by the other side is picked up. It stops
        /// as soon as Completed is true.
        /// </summary>
        private void UpdateUploadingTaskList(string attachmentFileListFileName)
        {
            Logger.Log("UpdateUploadingTaskList: start", LogMessageLevel.Info);

            var repeatFileReadCount = 300;
            var sleepTimeSeconds = 1;
            
            for (var i = 0; i < repeatFileReadCount; i++)
            {
                var inputAttachmentFileList = ReadInputAttachmentFileList(attachmentFileListFileName);
                if (inputAttachmentFileList != null)
                {
                    UpdateAttachedFilesInSupportRequestPresener(inputAttachmentFileList.AttachedFileList);
                    if (inputAttachmentFileList.Completed)
                    {
                        break;
                    }
                }
                Thread.Sleep(TimeSpan.FromSeconds(sleepTimeSeconds));
            }
        }

        /// <summary>
        /// Merges incoming tasks into the attached-file list by exact, case-sensitive FilePath
        /// equality. Matching entries refresh their size and status. Unknown paths are appended,
        /// followed by one grid refresh on the UI thread.
        /// </summary>
        private void UpdateAttachedFilesInSupportRequestPresener(List<InputUploadingTask> uploadingTaskList)
        {
            Logger.Log("UpdateAttachedFilesInSupportRequestPresener: start", LogMessageLevel.Info);

            var newAttachedFileExist = false;
            foreach (var attachedFile in uploadingTaskList)
            {
                var found = false;
                foreach (var supportRequestPresenerAttachedFile in SupportRequestPresener.AttachedFilesList)
                {
                    if (supportRequestPresenerAttachedFile.FilePath.Equals(attachedFile.FilePath))
                    {
                        found = true;
                        // Example: incoming Completed=true and local Completed=false gives one
                        // last refresh. When both are true, the refresh is skipped. An incoming
                        // task that is not completed always refreshes.
                        if (!attachedFile.Completed || attachedFile.Completed && !supportRequestPresenerAttachedFile.Completed)
                        {
                            supportRequestPresenerAttachedFile.UpdateFileSizeAndStatus();
                            SupportRequestPresener.RaiseRefreshed();
                        }
                        break;
                    }
                }
                if (!found)
                {
                    Logger.Log("UpdateAttachedFilesInSupportRequestPresener: AttachedFilesList.Add " + attachedFile.FilePath, LogMessageLevel.Info);
                    SupportRequestPresener.AttachedFilesList.Add(new AttachedFile(attachedFile));
                    newAttachedFileExist = true;
                }
            }
            if (newAttachedFileExist)
            {
                Dispatcher.BeginInvoke(new Action(() => { AttachedFilesGrid.Items.Refresh(); }), null);
            }
        }
        #region ---------------------------Progress Bar and Interactions with UI-------------------------

        /// <summary>
        /// Reference-counts requests for the loading bar. Example: Visible, Visible, Hidden leaves
        /// the count at 1 and the bar shown; a second Hidden brings it to 0, hides the bar and
        /// shows TextUpdater if updateRequired is set. Values other than Visible and Hidden are
        /// ignored. It touches controls, so background callers go through the Dispatcher.
        /// </summary>
        private void SetLoadingProgressBarVisibility(Visibility newVisibility)
        {
            if (newVisibility == Visibility.Visible)
            {
                workingProcesses++;
                this.LoadingProgressBar.Visibility = newVisibility;
            }
            else if (newVisibility == Visibility.Hidden)
            {
                workingProcesses--;
                if (workingProcesses < 1)
                {
                    this.LoadingProgressBar.Visibility = newVisibility;
                    if (updateRequired)
                    {
                        this.TextUpdater.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Must be paired with ReleaseAttachmentListDataTableFrame to keep the progress counter
        /// balanced.
        /// </summary>
        public void BlockAttachmentListDataTableFrame()
        {
            Logger.Log("BlockAttachmentListDataTableFrame", LogMessageLevel.Info);
            AttachedFilesGrid.IsEnabled = false;
            BtnSend.IsEnabled = false;
            SetLoadingProgressBarVisibility(Visibility.Visible);
        }

        public void ReleaseAttachmentListDataTableFrame()
        {
            Logger.Log("ReleaseAttachmentListDataTableFrame", LogMessageLevel.Info);
            AttachedFilesGrid.IsEnabled = true;
            BtnSend.IsEnabled = true;
            SetLoadingProgressBarVisibility(Visibility.Hidden);
        }

        /// <summary>
        /// Unlike the frame methods, this leaves the progress counter alone. Any later Release or
        /// Unlock enables the button again.
        /// </summary>
        public void BlockBtnSend()
        {
            BtnSend.IsEnabled = false;
        }

        public void UnlockBtnSend()
        {
            BtnSend.IsEnabled = true;
        }
        /// <summary>
        /// Returns null and logs the error when the content is not valid JSON for
        /// InputZipAndAttachFileList.
        /// </summary>
        private InputZipAndAttachFileList GetInputZipAndAttachFileList(string fileContent)
        {
            var inputZipAndAttachFileList = default(InputZipAndAttachFileList);
            try
            {
                inputZipAndAttachFileList = JsonConvert.DeserializeObject<InputZipAndAttachFileList>(fileContent);
            }
            catch (Exception ex)
            {
                Logger.Log("GetInputZipAndAttachFileList error: " + ex.Message, LogMessageLevel.Info);
            }
            return inputZipAndAttachFileList;
        }

        /// <summary>
        /// Returns null when the file is missing, so the polling loops can retry. Deserialization
        /// errors are not caught here, so they reach the calling method. The file is not deleted.
        /// </summary>
        private InputAttachmentFileList ReadInputAttachmentFileList(string attachmentFileListFileName)
        {
            var inputAttachmentFileList = default(InputAttachmentFileList);
            Logger.Log("Try to read attachment file list from file " + attachmentFileListFileName, LogMessageLevel.Info);
            if (File.Exists(attachmentFileListFileName))
            {
                inputAttachmentFileList = JsonConvert.DeserializeObject<InputAttachmentFileList>(File.ReadAllText(attachmentFileListFileName, Encoding.UTF8));
            }
            return inputAttachmentFileList;
        }

        /// <summary>
        /// Deletes only paths that begin with Path.GetTempPath(), compared ignoring case. Example:
        /// with a temp path of C:\Temp\, the file C:\Temp\a.txt is deleted and D:\a.txt is left in
        /// place. Delete errors are logged and swallowed.
        /// </summary>
        private void DeleteFileInTempFolder(string tempFilePath)
        {
            Logger.Log("DeleteFileInTempFolder " + tempFilePath, LogMessageLevel.Info);
            var tempFolderPath = Path.GetTempPath();
            if (tempFilePath.StartsWith(tempFolderPath, StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Keeps the loading bar shown while it polls up to 10 times, 1 second apart. Unparsable
        /// text leaves the count at 0, which counts as no update. The Hidden call at the end always
        /// balances the Visible call, and that is when a positive count reveals the updater text.
        /// </summary>
        private void GetModulesToUpdateCount(string fileWithModulesToUpdateCount)
        {
            Dispatcher.BeginInvoke(new Action(() => { SetLoadingProgressBarVisibility(Visibility.Visible); }), null);

            var repeatFileReadCount = 10;
            var sleepTimeSeconds = 1;

            for (var i = 0; i < repeatFileReadCount; i++)
            {
                var fileContent = ReadTempFileContent(fileWithModulesToUpdateCount);
                if (fileContent != null)
                {
                    var count = 0;
                    if (!int.TryParse(fileContent, out count))
                    {
                        Logger.Log("GetModulesToUpdateCount: Unable to parse string: '" + fileContent + "'", LogMessageLevel.Info);
                    }
                    if (count <= 0)
                    {
                        break;
                    }
                    updateRequired = true;
                    break;
                }
                Thread.Sleep(TimeSpan.FromSeconds(sleepTimeSeconds));
            }

            Dispatcher.BeginInvoke(new Action(() => { SetLoadingProgressBarVisibility(Visibility.Hidden); }), null);
        }
        #endregion

        #region ---------------------------Logic-------------------------

        /// <summary>
        /// Copies the parameters into the presenter and builds a fresh list. The grid's ItemsSource
        /// is that same plain list, which is why later Add and Remove calls are followed by
        /// Items.Refresh.
        /// </summary>
        private void FillFields(InputParameters inputParameters)
        {
            SupportRequestPresener.AppName = inputParameters.CAMName;
            SupportRequestPresener.AppVersion = inputParameters.AppVersion;
            SupportRequestPresener.DistribId = inputParameters.DistribID;
            SupportRequestPresener.Revision = inputParameters.Revision;
            SupportRequestPresener.Email = inputParameters.Email;
            SupportRequestPresener.LicId = inputParameters.LicId;
            SupportRequestPresener.AttachedFilesList = new List<AttachedFile>();
            foreach (var uploadingTask in inputParameters.AttachedFileList)
            {
                SupportRequestPresener.AttachedFilesList.Add(new AttachedFile(uploadingTask));
            }
            AttachedFilesGrid.ItemsSource = SupportRequestPresener.AttachedFilesList;
        }

        /// <summary>
        /// Builds one presenter per RequestType value, in enum declaration order.
        /// </summary>
        private List<RequestTypePresenter> LoadRequestTypeItems()
        {
            var requestTypes = new List<RequestTypePresenter>();
            App.ExceptError(() =>
            {
                foreach (RequestType requestType in Enum.GetValues(typeof(RequestType)))
                {
                    requestTypes.Add(new RequestTypePresenter(requestType));
                }
            });
            return requestTypes;
        }
        
        /// <summary>
        /// Stores a 1-based row number. A row at index 0 gets RowIndex 1.
        /// </summary>
        private void AttachedFilesGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e.Row.Item != null && e.Row.Item is AttachedFile)
            {
                ((AttachedFile)e.Row.Item).RowIndex = e.Row.GetIndex() + 1;
            }
        }
        #endregion

        #region ---------------------------Buttons-------------------------
        /// <summary>
        /// Walks up the visual tree from the clicked button to its DataGridRow. Removing "logs.zip"
        /// (any case) first asks for confirmation, and a Negative answer aborts. A zip task is
        /// flagged Cancelled so that a running save for it stops. The walk continues to the tree
        /// root after a match.
        /// </summary>
        private async void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            for (Visual visual = sender as Visual; visual != null; visual = VisualTreeHelper.GetParent(visual) as Visual)
            {
                if (visual is DataGridRow row)
                {
                    var file = (AttachedFile) row.Item;
                    if (file.Name.ToLower().Equals("logs.zip"))
                    {
                        if (await App.ShowMetroMessageBox(Strings.MsgCheckInformation,
                                Strings.MsgAffirmativeToDeleteAttachedLogs, MessageDialogStyle.AffirmativeAndNegative,
                                Strings.BtnYes, Strings.BtnNo) == MessageDialogResult.Negative)
                        {
                            return;
                        }
                    }
                    if (file.InputUploadingTask.ZipAndAttachFile != null)
                    {
                        file.InputUploadingTask.ZipAndAttachFile.Cancelled = true;
                    }
                    SupportRequestPresener.AttachedFilesList.Remove(file);
                    AttachedFilesGrid.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Opens Explorer with the row's file selected. A file that no longer exists is ignored.
        /// </summary>
        private void BtnView_Click(object sender, RoutedEventArgs e)
        {
            for (Visual visual = sender as Visual; visual != null; visual = VisualTreeHelper.GetParent(visual) as Visual)
            {
                if (visual is DataGridRow row)
                {
                    var fileName = ((AttachedFile)row.Item).FilePath;
                    if (!File.Exists(fileName))
                    {
                        return; //no such a file
                    }
                    var argument = "/select, \"" + fileName + "\"";
                    Process.Start("explorer.exe", argument);
                }
            }
        }

        /// <summary>
        /// Sends each selected file through the duplicate check in HandleFileOpen, then refreshes
        /// the grid once.
        /// </summary>
        private void AddAttachmentFile_Click(object sender, RoutedEventArgs ew)
        {
            App.ExceptError(() =>
            {
                Logger.Log("AddAttachmentFile_Click", LogMessageLevel.Info);
                var dlg = new OpenFileDialog {Multiselect = true};
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                dlg.Filter = "All files (*.*)|*.*";
                if (dlg.ShowDialog().GetValueOrDefault() == true)
                {
                    foreach (string filename in dlg.FileNames)
                    {
                        HandleFileOpen(filename);
                    }

                    AttachedFilesGrid.Items.Refresh();
                }
            });
        }

        /// <summary>
        /// Ignores drops that carry no file paths. Each dropped path passes the same duplicate
        /// check as files picked in the dialog.
        /// </summary>
        private void DataGrid_Drop(object sender, DragEventArgs ew)
        {
            App.ExceptError(() =>
            {
                Logger.Log("DataGrid_Drop", LogMessageLevel.Info);
                if (ew.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])ew.Data.GetData(DataFormats.FileDrop);
                    foreach (var filename in files)
                    {
                        HandleFileOpen(filename);
                    }

                    AttachedFilesGrid.Items.Refresh();
                }
            });
        }

        /// <summary>
        /// A file counts as already attached when its name, size and MD5 all match an existing
        /// entry. Because &amp;&amp; short-circuits, sizes are read only after the names match, and
        /// hashes are computed only after the sizes match. Example: same name but different sizes
        /// means no hashing and the file is added. New files become attach-only tasks.
        /// </summary>
        private void HandleFileOpen(string filename)
        {
            var alreadyAttached = false;
            foreach (var attachedFile in SupportRequestPresener.AttachedFilesList)
            {
                 if (attachedFile.Name.Equals(Common.GetFileName(filename))
                    && Common.GetSizeInBytes(attachedFile.FilePath) == Common.GetSizeInBytes(filename)
                    && Common.CalculateMD5(attachedFile.FilePath).Equals(Common.CalculateMD5(filename)))
                 {
                     alreadyAttached = true;
                     break;
                 }
            }
            if (!alreadyAttached)
            {
                SupportRequestPresener.AttachedFilesList.Add(new AttachedFile(new InputUploadingTask(filename, false, true)));
            }
        }

        /// <summary>
        /// Starts the stored updater executable with a fixed argument string.
        /// </summary>
        private void RunUpdater_Click(object sender, RoutedEventArgs e)
        {
            Common.RunProcessAsync(SupportRequestPresener.UpdaterExeFileName, "updateupdaterfirstshowui");
        }

        /// <summary>
        /// Flags every zip task as cancelled before the application shuts down.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            StopCurrentArchiving();
            App.ShutDown(true);
        }

        /// <summary>
        /// Выставляет признак отмены архивации всех архивируемых файлов.
        /// </summary>
        public void StopCurrentArchiving()
        {
            // Sleeps 100 ms on the calling thread after each zip task it flags. With three zip
            // tasks, Cancel_Click waits about 300 ms before shutdown.
            foreach (var uploadingTask in SupportRequestPresener.AttachedFilesList)
            {
                if (uploadingTask.InputUploadingTask.ZipAndAttachFile != null)
                {
                    uploadingTask.InputUploadingTask.ZipAndAttachFile.Cancelled = true;
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }

            }
        }

        /// <summary>
        /// Turns on error validation and then checks the email. An invalid email focuses the email
        /// box and stops, unless IsCAMDomain is true and the user confirms the address. The message
        /// check follows. The request is then sent behind a progress dialog, and any exception is
        /// logged and shown to the user.
        /// </summary>
        private async void SendSupportMessage_Click(object sender, RoutedEventArgs e)
        {
            Logger.Log("SendSupportMessage_Click", LogMessageLevel.Info);
            SupportRequestPresener.EnableErrorValidation();
            if (!SupportRequestPresener.SupportRequest.IsValidEmail())
            {
                MainWindow.TbEmail.Focus();

                if (SupportRequestPresener.SupportRequest.IsCAMDomain())
                {
                    if (await App.ShowMetroMessageBox(Strings.MsgCheckInformation, $"{Strings.MsgcCheckReplyToEmail} {SupportRequestPresener.Email}. {Strings.MsgIsCorrect}", 
                        MessageDialogStyle.AffirmativeAndNegative, Strings.BtnYesSend, Strings.BtnNoChange) == MessageDialogResult.Negative)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            if (!SupportRequestPresener.SupportRequest.IsValidMessage())
            {
                TbMessage.Focus();
                return;
            }

            try
            {
                await App.RunLongTaskShowDialog(SupportRequestPresener.SupportRequest.SendRequest, Strings.DialogSendHeader, Strings.DialogSendContent);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                await App.ShowMetroMessageBox(Strings.DialogErrorHeader, ex.Message, MessageDialogStyle.Affirmative, Strings.DialogAffermative);
            }
        }
        #endregion

        #region ---------------------------Actions-------------------------
        /// <summary>
        /// Copies the chosen enum value into the request. Empty selections and items of other types
        /// are ignored.
        /// </summary>
        private void CbRequestType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0 && e.AddedItems[0] != null && e.AddedItems[0] is RequestTypePresenter)
            {
                SupportRequestPresener.SupportRequest.Type = ((RequestTypePresenter)e.AddedItems[0]).Value;
            }
        }

        /// <summary>
        /// Switches email validation on at the first edit. Later edits skip the call.
        /// </summary>
        private void TbEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!SupportRequestPresener.EmailValidationEnabled)
            {
                SupportRequestPresener.EnableMailValidation();
            }
        }
        /// <summary>
        /// Works like the email handler, except that nothing happens when message validation was
        /// force-disabled at startup.
        /// </summary>
        private void TbMessage_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ForceDisableMsgValidation)
            {
                return;
            }
            if (!SupportRequestPresener.MessageValidationEnabled)
            {
                SupportRequestPresener.EnableMsgValidation();
            }
        }
        #endregion

        /// <summary>
        /// Opens the link through the shell and marks the event handled so the hyperlink does not
        /// navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(GetBugReportBestPracticeLink()) { UseShellExecute = true });
            e.Handled = true;
        }

        /// <summary>
        /// Returns the Russian link when the application reports the Russian language flag, and the
        /// English link otherwise.
        /// </summary>
        public string GetBugReportBestPracticeLink()
        {
            if (((App)Application.Current).IsRussianLangPassed())
            {
                return BugReportBestPracticeRus;
            }
            return BugReportBestPracticeEng;
        }
    }
}
