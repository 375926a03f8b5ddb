/*
 * Wraps one InputUploadingTask as a bindable attachment row with a path, a display name and size
 * text. Completed, IsArchiving and Error are read live from the task, so bound views see a change
 * only when RaiseRefreshed or UpdateFileSizeAndStatus raises the notifications.
 */
using SendSupportMessage.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace SendSupportMessage.Model
{
    public class AttachedFile : INotifyPropertyChanged
    {
        public string FilePath { get; internal set; }

        public string Name { get; internal set; }

        public string Size { get; internal set; }

        public int RowIndex { get; set; }


        public InputUploadingTask InputUploadingTask { get; set; }

        /// <summary>
        /// Needs a non-null InputUploadingTask. Completed and IsArchiving are always opposites.
        /// </summary>
        public bool Completed => InputUploadingTask.Completed;

        public bool IsArchiving => !InputUploadingTask.Completed;

        /// <summary>
        /// Stays false while the task has no ZipAndAttachFile, so a file without an archive job
        /// never shows an error.
        /// </summary>
        public bool Error => (InputUploadingTask.ZipAndAttachFile != null) && InputUploadingTask.ZipAndAttachFile.Error;



        public AttachedFile(InputUploadingTask inputUploadingTask)
        {
            InputUploadingTask = inputUploadingTask;
            FilePath = inputUploadingTask.FilePath;
            Name = Common.GetFileName(FilePath);
            Size = Common.GetSize(FilePath);
        }

        /// <summary>
        /// Re-reads the size from disk, since it can differ from the value taken in the
        /// constructor, then refreshes the status flags in the same pass.
        /// </summary>
        public void UpdateFileSizeAndStatus()
        {
            Size = Common.GetSize(FilePath);
            RaiseRefreshed();
        }

        void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaiseRefreshed()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Completed"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsArchiving"));
            OnPropertyChanged(new PropertyChangedEventArgs("Size"));
        }

        /// <summary>
        /// Matches the file-name suffix without regard to case, so "C:\Temp\MyProject.ZIP" counts
        /// as a project file. The folder part of the path is ignored.
        /// </summary>
        public bool IsProjectFile()
        {
            return Path.GetFileName(FilePath).ToLower().EndsWith("project.zip");
        }

        public bool IsSettingsFile()
        {
            return Path.GetFileName(FilePath).ToLower().EndsWith("settings.zip");
        }

        public bool IsLogsFile()
        {
            return Path.GetFileName(FilePath).ToLower().EndsWith("logs.zip");
        }
    }
}
