using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ValvoNia.Controller;
using ValvoNia.Controller.Log;
using ValvoNia.Helpers;
using ValvoNia.Model;
using ValvoNia.Model.Presenter;

namespace ValvoNia
{
    /// <summary>
    /// Shows the files to upload and uploads them through a pool of tasks. It takes the tasks that
    /// further instances add to the shared task file as soon as they write it, and again when the
    /// pool is done; when there are none and every file is sent, the program ends. Failed or
    /// cancelled files stay in the list to be restarted.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int ThreadsMaxCount = 3;

        private readonly TaskPoolEx taskPool = new TaskPoolEx(ThreadsMaxCount);

        private readonly List<UploadingTaskPresenter> presenters = new List<UploadingTaskPresenter>();

        /// <summary>
        /// Every task taken so far, also those whose row could not be made.
        /// </summary>
        private readonly List<UploadingTask> takenTasks = new List<UploadingTask>();

        private readonly FileSystemWatcher handOverWatcher = new FileSystemWatcher(Path.GetDirectoryName(App.GetTempFilePath()), Path.GetFileName(App.GetTempFilePath()));

        public MainWindow(List<UploadingTask> uploadingTaskList)
        {
            InitializeComponent();
            UploadingTasksGrid.ItemsSource = presenters;
            taskPool.Completed += TaskPool_Completed;
            handOverWatcher.Changed += (s, e) => Dispatcher.BeginInvoke(new Action(() => App.ExceptError(() => TakeHandedOverTasks())));
            handOverWatcher.EnableRaisingEvents = true;
            Show();
            AddTasks(uploadingTaskList);
        }

        private void AddTasks(List<UploadingTask> uploadingTaskList)
        {
            takenTasks.AddRange(uploadingTaskList);
            foreach (UploadingTask uploadingTask in uploadingTaskList)
            {
                App.ExceptError(() =>
                {
                    var presenter = new UploadingTaskPresenter(uploadingTask);
                    presenters.Add(presenter);
                    StartUpload(presenter);
                });
            }
            UploadingTasksGrid.Items.Refresh();
            if (presenters.All(p => p.Status == Status.Completed))
            {
                TaskPool_Completed(taskPool, EventArgs.Empty);
            }
        }

        private void StartUpload(UploadingTaskPresenter presenter)
        {
            presenter.Status = Status.Ready;
            presenter.Progress = 0;
            presenter.RaiseRefreshed();
            presenter.UploadingTask.cts = new CancellationTokenSource();
            taskPool.Add(() => Upload(presenter), presenter.UploadingTask.Id);
        }

        /// <summary>
        /// Never throws: a failure shows as the row's status, so the pool goes on with the others.
        /// </summary>
        private async Task Upload(UploadingTaskPresenter presenter)
        {
            UploadingTask uploadingTask = presenter.UploadingTask;
            presenter.Status = Status.Uploading;
            presenter.RaiseRefreshed();
            try
            {
                var progress = new Progress<int>(value => { presenter.Progress = value; presenter.RaiseRefreshed(); });
                bool accepted = await Uploader.UploadAsync(PublicConstants.UrlUploadSupportAttachment, uploadingTask, progress, uploadingTask.cts.Token);
                presenter.Status = accepted ? Status.Completed : Status.Error;
                Logger.Log("Upload " + uploadingTask + ": " + presenter.Status, LogMessageLevel.Info);
                if (accepted && uploadingTask.Delete)
                {
                    File.Delete(uploadingTask.FilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                presenter.Status = uploadingTask.cts.IsCancellationRequested ? Status.Cancelled : Status.Error;
            }
            presenter.RaiseRefreshed();
        }

        private void TaskPool_Completed(object sender, EventArgs e)
        {
            if (!TakeHandedOverTasks() && presenters.All(p => p.Status == Status.Completed))
            {
                App.ShutDown();
            }
        }

        /// <returns>whether the shared task file held tasks not taken yet</returns>
        private bool TakeHandedOverTasks()
        {
            List<UploadingTask> added = App.GetUploadTaskList(App.GetTempFilePath())
                .Where(t => !takenTasks.Any(taken => taken.EqualsUploading(t))).ToList();
            if (added.Count > 0)
            {
                AddTasks(added);
            }
            return added.Count > 0;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is UploadingTaskPresenter presenter)
            {
                // A running upload ends as cancelled in Upload; a waiting one is taken from the pool.
                presenter.UploadingTask.cts.Cancel();
                if (presenter.Status == Status.Ready)
                {
                    taskPool.RemoveTaskFromPool(presenter.UploadingTask.Id);
                    presenter.Status = Status.Cancelled;
                    presenter.RaiseRefreshed();
                }
            }
        }

        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is UploadingTaskPresenter presenter)
            {
                StartUpload(presenter);
            }
        }

        private void UploadingTasksGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (e.Row.Item is UploadingTaskPresenter presenter)
            {
                presenter.RowIndex = e.Row.GetIndex() + 1;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            taskPool.ClearWaitingQueue();
            foreach (UploadingTaskPresenter presenter in presenters)
            {
                presenter.UploadingTask.cts?.Cancel();
            }
        }
    }
}
