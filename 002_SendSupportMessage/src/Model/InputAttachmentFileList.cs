using System.Collections.Generic;

namespace SendSupportMessage.Model
{
    /// <summary>
    /// A list of attachments that its writer may still be filling: Completed is set once all are
    /// in.
    /// </summary>
    public class InputAttachmentFileList
    {
        public List<InputUploadingTask> AttachedFileList { get; set; } = new List<InputUploadingTask>();

        public bool Completed { get; set; }
    }
}
