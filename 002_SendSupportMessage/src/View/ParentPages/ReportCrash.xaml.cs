/*
 * Drives the crash-report page. It fills a SupportRequestPresenter from the input parameters, then
 * uses thread-pool tasks to poll for a temp file holding the user's email and for a JSON file
 * listing files to zip or attach. Listed zip entries are archived with DotNetZip, and progress
 * callbacks update each AttachedFile. Sending is gated by two shared flags: the send click sends
 * at once only if readyToSend is already true. Otherwise AllowSending, reached when there is no
 * list, it never appears, or zipping ends, performs the send. Cancel marks every zip task
 * cancelled before shutting the app down.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using SendSupportMessage.Controller;
using SendSupportMessage.Model;
using SendSupportMessage.Model.Presenters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SendSupportMessage.View.ParentPages
{
    /// <summary>
    /// Логика взаимодействия для ReportCrash.xaml
    /// </summary>
    public partial class ReportCrash : Page
    {
        /// <summary>
        /// Model behind the page, also used as the DataContext; background tasks add attached files
        /// to it.
        /// </summary>
        public SupportRequestPresenter SupportRequestPresener = new SupportRequestPresenter();
        /// <summary>
        /// Set by the send click; AllowSending reads it to decide whether to send on the click's
        /// behalf.
        /// </summary>
        private bool sendClicked = false;
        /// <summary>
        /// False while attachments are being zipped; set to true when there is no list file, when
        /// it never appears, or when zipping ends.
        /// </summary>
        private bool readyToSend = false;
        /// <summary>
        /// Send-project checkbox value captured on the send click, for a send made later.
        /// </summary>
        private bool sendProject = false;
        /// <summary>
        /// Time of the last throttled progress refresh in ZipProgress; a single value shared by all
        /// archives on this page.
        /// </summary>
        private DateTime lastRefreshTime = DateTime.Now;

        /// <summary>
        /// Kept so the send click can hide the main window.
        /// </summary>
        private MainWindow mainWindow;
        public ReportCrash(InputParameters inputParameters, MainWindow mainWindow)
        {
            this.mainWindow = mainWindow;

            InitializeComponent();

            // Fills the presenter before CrashReport is set and before it becomes the DataContext,
            // so the first binding pass sees the input values.
            FillFields(inputParameters);
            SupportRequestPresener.SupportRequest.CrashReport = true;
            DataContext = SupportRequestPresener;
            
            // The email file is only polled when the input parameters supplied no email; a null
            // Email and an empty one both count as missing.
            if (SupportRequestPresener.Email == null || SupportRequestPresener.Email.Length == 0)
            {
                if (inputParameters.UserEmailFileName != null && inputParameters.UserEmailFileName.Length > 0)
                {
                    App.ExceptError(() =>
                    {
                        // ExceptError wraps only the start of the task; GetUserEmail itself runs
                        // on a thread-pool thread after the constructor returns.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            GetUserEmail(inputParameters.UserEmailFileName);
                        });
                    });
                }
            }
            
            // Without a list file name there is nothing to zip, so the page is ready to send at
            // once. With one, readyToSend stays false until the background task calls
            // AllowSending.
            if (inputParameters.ZipAndAttachFileListFileName != null && inputParameters.ZipAndAttachFileListFileName.Length > 0)
            {
                App.ExceptError(() =>
                {
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        GetZipAndAttachFileList(inputParameters.ZipAndAttachFileListFileName);
                    });
                });
            }
            else
            {
                readyToSend = true;
            }
        }

        private void GetUserEmail(String fileWithUserEmail)
        {
            // Polls up to 5 times, sleeping 1 second after each miss, so it gives up after about 5
            // seconds; the first non-null read ends the loop.
            var tryCount = 5;
            var delaySec = 1;
            for (var i = 0; i < tryCount; i++)
            {
                var email = ReadTempFileContent(fileWithUserEmail);
                // An existing but empty file yields an empty string, not null, so it also stops
                // the loop and sets Email to empty.
                if (email != null)
                {
                    SupportRequestPresener.Email = email;
                    // Email is set from a background thread; RaiseRefreshed notifies the bound
                    // view of the new value.
                    SupportRequestPresener.RaiseRefreshed();
                    break;
                }
                Thread.Sleep(TimeSpan.FromSeconds(delaySec));
            }
        }

        private string ReadTempFileContent(string tempFileName)
        {
            string tempFileContent = null;
            Logger.Log("Try to read content from file " + tempFileName, LogMessageLevel.Info);
            // Returns null when the file does not exist, which both pollers treat as not yet
            // available.
            if (File.Exists(tempFileName))
            {
                tempFileContent = File.ReadAllText(tempFileName, Encoding.UTF8).Trim();
                // The file is consumed once it is read. Deletion happens only for paths inside the
                // temp folder, so a file elsewhere stays on disk.
                DeleteFileInTempFolder(tempFileName);
            }
            return tempFileContent;
        }

        private void ZipProgress(object sender, Ionic.Zip.SaveProgressEventArgs e, AttachedFile attachedFile)
        {
            // A cancel requested through StopCurrentArchiving is seen here at the next progress
            // event, where setting e.Cancel stops the save.
            if (attachedFile.InputUploadingTask.ZipAndAttachFile.Cancelled == true)
            {
                e.Cancel = true;
            }

            if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_Completed)
            {
                attachedFile.InputUploadingTask.Completed = true;
            }
            // Refreshes at most about every 500 ms, but the completion event always refreshes.
            // Example: with the last refresh at 0 ms, events at 200 ms and 400 ms are skipped and
            // one at 600 ms refreshes.
            if (lastRefreshTime.AddMilliseconds(500) < DateTime.Now || attachedFile.InputUploadingTask.Completed)
            {
                lastRefreshTime = DateTime.Now;
                attachedFile.UpdateFileSizeAndStatus();
            }
        }

        private void ZipError(object sender, Ionic.Zip.ZipErrorEventArgs e, AttachedFile attachedFile)
        {
            // Marks the task failed and refreshes its row before logging the archive name.
            attachedFile.InputUploadingTask.Error = true;
            attachedFile.RaiseRefreshed();
            Logger.Log("Zipping progress error: " + e.ArchiveName + ": " + e.ToString(), LogMessageLevel.Info);
        }

        /// <summary>
        /// Same polling as GetUserEmail: 5 tries, 1 second apart. If the list file never appears,
        /// readyToSend is set and a pending send goes out without attachments from the list.
        /// </summary>
        private void GetZipAndAttachFileList(String zipAndAttachFileListFileName)
        {
            Logger.Log("GetZipAndAttachFileList: start", LogMessageLevel.Info);
            var tryCount = 5;
            var delaySec = 1;
            for (var i = 0; i < tryCount; i++)
            {
                Logger.Log("Try to read attachment file list from file " + zipAndAttachFileListFileName, LogMessageLevel.Info);
                string attachmentFileListJson = null;
                // A read failure is logged and counts as one failed try, so polling goes on.
                try
                {
                    attachmentFileListJson = ReadTempFileContent(zipAndAttachFileListFileName);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
                if (attachmentFileListJson != null)
                {
                    // On success, zipping runs on this same background thread and ends in
                    // AllowSending; the return skips the fallback call after the loop.
                    ReadZipAndAttachFileList(attachmentFileListJson);
                    return;
                }
                Thread.Sleep(TimeSpan.FromSeconds(delaySec));
            }
            AllowSending();
        }

        private void ReadZipAndAttachFileList(String fileContent)
        {
            // Cleared again so a click that arrives while zipping runs is deferred to
            // AllowSending.
            readyToSend = false;
            var inputZipAndAttachFileList = GetInputZipAndAttachFileList(fileContent);
            // If the JSON could not be parsed, the null result skips all zipping and the method
            // still reaches AllowSending.
            if (inputZipAndAttachFileList != null)
            {
                foreach (var zipAndAttachFile in inputZipAndAttachFileList.ZipAndAttachFileList)
                {
                    // Listed entries are appended after the files from FillFields: zip entries
                    // first, then plain attachments, each wrapped in a new InputUploadingTask with
                    // its own flag set.
                    var newFile = new AttachedFile(new InputUploadingTask(zipAndAttachFile, true, false, false));
                    SupportRequestPresener.AttachedFilesList.Add(newFile);
                }
                foreach (var attachFile in inputZipAndAttachFileList.AttachFileList)
                {
                    var newFile = new AttachedFile(new InputUploadingTask(attachFile, false, true, false));
                    SupportRequestPresener.AttachedFilesList.Add(newFile);
                }

                // Iterates a copy, so files added to AttachedFilesList during zipping do not
                // disturb the enumeration. Entries whose task has no ZipAndAttachFile are skipped.
                foreach (var fileToZipPresenter in SupportRequestPresener.AttachedFilesList.ToList())
                {
                    // A new ZipFile for each attachment, so each archive's progress and error
                    // handlers are bound to exactly one AttachedFile through the captured
                    // fileToZipPresenter.
                    using (var zip = new Ionic.Zip.ZipFile(Encoding.UTF8))
                    {
                        var zipAndAttachFile = fileToZipPresenter.InputUploadingTask.ZipAndAttachFile;
                        if (zipAndAttachFile != null)
                        {
                            try
                            {
                                EventHandler<Ionic.Zip.SaveProgressEventArgs> zipProgress = (object s, SaveProgressEventArgs e) => { ZipProgress(s, e, fileToZipPresenter); };
                                zip.SaveProgress += zipProgress;

                                EventHandler<Ionic.Zip.ZipErrorEventArgs> zipError = (object s, ZipErrorEventArgs e) => { ZipError(s, e, fileToZipPresenter); };
                                zip.ZipError += zipError;

                                // Each content entry is added on its own; a failing entry is
                                // logged and the remaining entries are still archived.
                                foreach (var zipContent in zipAndAttachFile.content)
                                {
                                    try
                                    {
                                        // Type is matched case-insensitively against "file" and
                                        // "folder", and any other type adds nothing. A single file
                                        // goes to the archive root.
                                        if (zipContent.Type.ToLower().Equals("file"))
                                        {
                                            zip.AddFile(zipContent.Filename, "");
                                        }
                                        else if (zipContent.Type.ToLower().Equals("folder"))
                                        {
                                            // With an extension filter such as "log", files
                                            // matching "*.log" under the folder are selected
                                            // recursively into the archive root; without a filter,
                                            // the whole directory is added.
                                            if (zipContent.ExtFilter != null && zipContent.ExtFilter.Length > 0)
                                            {
                                                zip.AddSelectedFiles("*." + zipContent.ExtFilter, zipContent.Filename, "", true);
                                            }
                                            else
                                            {
                                                zip.AddDirectory(zipContent.Filename);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.Log("GetZipAndAttachFileList: zip '" + zipAndAttachFile.ZipFilePath + "' error: " + e.Message, LogMessageLevel.Info);
                                    }
                                }
                                // File.Create overwrites any existing file at ZipFilePath; saving
                                // raises the progress events handled by ZipProgress.
                                using (System.IO.FileStream fs = System.IO.File.Create(zipAndAttachFile.ZipFilePath))
                                {
                                    zip.Save(fs);
                                }
                                // A cancelled archive is removed, but only when it lies inside the
                                // temp folder.
                                if (zipAndAttachFile.Cancelled == true)
                                {
                                    DeleteFileInTempFolder(zipAndAttachFile.ZipFilePath);
                                }
                            }
                            catch (Exception exc)
                            {
                                Logger.Log("GetZipAndAttachFileList: zipFile.Save '" + zipAndAttachFile.ZipFilePath + "' error: " + exc.Message, LogMessageLevel.Info);
                            }
                        }
                    }
                }
            }
            // Reached after every archive has been attempted, whether or not any of them failed.
            AllowSending();
        }

        /// <summary>
        /// Sets readyToSend. If the user already clicked send while the list was awaited or zipping
        /// ran, the send happens here on the background thread.
        /// </summary>
        private void AllowSending()
        {
            readyToSend = true;
            if (sendClicked)
            {
                SupportRequestPresener.SupportRequest.SendRequest(sendProject);
            }
        }

        private void UpdateUploadingTaskList(String attachmentFileListFileName)
        {
            Logger.Log("UpdateUploadingTaskList: start", LogMessageLevel.Info);
            // The progress file is not deleted, so each pass sees its latest content; the loop
            // ends early once that content reports Completed.
            for (var j = 0; j < 300/*приблизительно 5 минут*/; j++)
            {
                var inputAttachmentFileList = ReadInputAttachmentFileList(attachmentFileListFileName);
                if (inputAttachmentFileList != null)
                {
                    UpdateAttachedFilesInSupportRequestPresener(inputAttachmentFileList.AttachedFileList);
                    if (inputAttachmentFileList.Completed == true)
                    {
                        break;
                    }
                }
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Обновление файлов в модели запроса в поддержку SupportRequestPresenter
        /// </summary>
        /// <param name="uploadingTaskList">Входный список файлов с состоянием</param>
        private void UpdateAttachedFilesInSupportRequestPresener(List<InputUploadingTask> uploadingTaskList)
        {
            Logger.Log("UpdateAttachedFilesInSupportRequestPresener: start", LogMessageLevel.Info);
            // Paths are matched with string.Equals, which is ordinal and case-sensitive; an
            // unmatched path is appended as a new AttachedFile.
            foreach (var uploadingTaskItem in uploadingTaskList)
            {
                var fileIsExist = false;
                foreach (var attachedFile in SupportRequestPresener.AttachedFilesList)
                {
                    if (attachedFile.FilePath.Equals(uploadingTaskItem.FilePath))
                    {
                        fileIsExist = true;
                        // True only when both the incoming task and the existing file are
                        // completed; then there is nothing to refresh, and in every other case the
                        // row is refreshed.
                        if (uploadingTaskItem.Completed == true && (uploadingTaskItem.Completed == false || attachedFile.Completed == true))
                        {
                            break;
                        }
                        attachedFile.UpdateFileSizeAndStatus();
                        SupportRequestPresener.RaiseRefreshed();
                        break;
                    }
                }
                if (!fileIsExist)
                {
                    Logger.Log("UpdateAttachedFilesInSupportRequestPresener: AttachedFilesList.Add " + uploadingTaskItem.FilePath, LogMessageLevel.Info);
                    SupportRequestPresener.AttachedFilesList.Add(new AttachedFile(uploadingTaskItem));
                }
            }
        }

        public void BlockBtnSend()
        {
            BtnSend.IsEnabled = false;
        }

        public void UnlockBtnSend()
        {
            BtnSend.IsEnabled = true;
        }

        /// <summary>
        /// Returns null on malformed JSON instead of throwing, which makes ReadZipAndAttachFileList
        /// skip zipping.
        /// </summary>
        private InputZipAndAttachFileList GetInputZipAndAttachFileList(String fileContent)
        {
            InputZipAndAttachFileList inputZipAndAttachFileList = null;
            try
            {
                inputZipAndAttachFileList = JsonConvert.DeserializeObject<InputZipAndAttachFileList>(fileContent);
            }
            catch (Exception e)
            {
                Logger.Log("GetInputZipAndAttachFileList error: " + e.Message, LogMessageLevel.Info);
            }
            return inputZipAndAttachFileList;
        }

        private InputAttachmentFileList ReadInputAttachmentFileList(String attachmentFileListFileName)
        {
            InputAttachmentFileList inputAttachmentFileList = null;
            Logger.Log("Try to read attachment file list from file " + attachmentFileListFileName, LogMessageLevel.Info);
            // Unlike GetInputZipAndAttachFileList, a JSON error here is not caught and reaches the
            // caller.
            if (File.Exists(attachmentFileListFileName))
            {
                inputAttachmentFileList = JsonConvert.DeserializeObject<InputAttachmentFileList>(File.ReadAllText(attachmentFileListFileName, Encoding.UTF8));
            }
            return inputAttachmentFileList;
        }

        private void DeleteFileInTempFolder(String tempFilePath)
        {
            Logger.Log("DeleteFileInTempFolder " + tempFilePath, LogMessageLevel.Info);
            var tempPath = Path.GetTempPath();
            // Deletes only paths under Path.GetTempPath(), compared case-insensitively; a failed
            // delete is logged and the caller goes on.
            if (tempFilePath.StartsWith(tempPath, StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    File.Delete(tempFilePath);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        private void FillFields(InputParameters inputParameters)
        {
            SupportRequestPresener.AppName = inputParameters.CAMName;
            SupportRequestPresener.AppVersion = inputParameters.AppVersion;
            SupportRequestPresener.DistribId = inputParameters.DistribID;
            SupportRequestPresener.Revision = inputParameters.Revision;
            SupportRequestPresener.Email = inputParameters.Email;
            SupportRequestPresener.LicId = inputParameters.LicId;
            // Starts a fresh attachments list, seeded with the files given directly in the input
            // parameters.
            SupportRequestPresener.AttachedFilesList = new List<AttachedFile>();
            foreach (var fileToZip in inputParameters.AttachedFileList)
            {
                SupportRequestPresener.AttachedFilesList.Add(new AttachedFile(fileToZip));
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Zip tasks are flagged cancelled before shutdown so that running saves can stop at
            // their next progress event.
            StopCurrentArchiving();
            App.ShutDown(true);
        }

        public void StopCurrentArchiving()
        {
            foreach (var attachedFile in SupportRequestPresener.AttachedFilesList)
            {
                if (attachedFile.InputUploadingTask.ZipAndAttachFile != null)
                {
                    attachedFile.InputUploadingTask.ZipAndAttachFile.Cancelled = true;
                    // Waits 100 ms after each flagged task so ZipProgress can observe the flag;
                    // the total wait grows with the number of zip tasks.
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }
            }
        }

        private async void SendSupportMessage_Click(object sender, RoutedEventArgs e)
        {
            Logger.Log("SendSupportMessage_Click", LogMessageLevel.Info);
            // Captured here because a deferred send made later by AllowSending uses this value.
            sendProject = cbSendProject.IsChecked.Value;
            sendClicked = true;
            // The main window is hidden and removed from the taskbar right away, whether the send
            // happens now or later on the background thread.
            mainWindow.Visibility = Visibility.Hidden;
            mainWindow.ShowInTaskbar = false;
            // When the list is still awaited or zipping is still running, the request is sent later
            // by AllowSending, with the send-project checkbox value captured here.
            if (readyToSend)
            {
                SupportRequestPresener.SupportRequest.SendRequest(cbSendProject.IsChecked.Value);
            }
        }
    }
}
