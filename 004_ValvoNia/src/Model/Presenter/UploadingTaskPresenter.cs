/*
 * Wraps an UploadingTask for one list row. It computes the file name and size once, in the
 * constructor, and exposes Status and Progress with two derived flags. Setting Status or Progress
 * raises no event, so callers update them and then call RaiseRefreshed to push all four values to
 * the bindings.
 */
using ValvoNia.Helpers.ViewConverters;
using System.ComponentModel;

namespace ValvoNia.Model.Presenter
{
    public class UploadingTaskPresenter : INotifyPropertyChanged
    {
        public UploadingTask UploadingTask {get; private set;}        
        public bool NeedHide {get; set;}
        public int RowIndex {get; set;}
        public string Name { get; private set; } // uploadingTask.FilePath            
        public string Size {get; private set;} // uploadingTask.FilePath
        public Status Status { get; set; }
        public int Progress { get; set; }
        /// <summary>
        /// Error or Cancelled allows a restart, Ready or Uploading allows a cancel, and Completed
        /// allows neither.
        /// </summary>
        public bool NeedRestart => Status == Status.Error || Status == Status.Cancelled;
        public bool MayCancel => Status == Status.Ready || Status == Status.Uploading;
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);            
        }

        public void RaiseRefreshed()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Status"));
            OnPropertyChanged(new PropertyChangedEventArgs("Progress"));
            OnPropertyChanged(new PropertyChangedEventArgs("NeedRestart"));
            OnPropertyChanged(new PropertyChangedEventArgs("MayCancel"));
        }

        public UploadingTaskPresenter(UploadingTask uploadingTask)
        {
            UploadingTask = uploadingTask;
            // The size is read from disk here, so building a presenter for a missing file throws,
            // and Size does not change if the file later changes.
            Size = FileSizeConverter.GetSize(UploadingTask.FilePath);
            Name = FileNameConverter.GetFileName(UploadingTask.FilePath);
        }
    }
}
