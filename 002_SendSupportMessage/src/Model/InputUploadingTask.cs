using Newtonsoft.Json;

namespace SendSupportMessage.Model
{
    /// <summary>
    /// A file to attach: given as it is (Completed from the start), or an archive that is still to
    /// be zipped from ZipAndAttachFile. Delete tells the uploader to remove the file once sent.
    /// </summary>
    public class InputUploadingTask
    {
        private bool error;

        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        [JsonProperty("delete")]
        public bool Delete { get; set; }

        [JsonProperty("completed")]
        public bool Completed { get; set; }

        /// <summary>
        /// A zipping error is kept on the ZipAndAttachFile too, where AttachedFile.Error reads it.
        /// </summary>
        [JsonProperty("error")]
        public bool Error
        {
            get { return ZipAndAttachFile != null ? ZipAndAttachFile.Error : error; }
            set
            {
                error = value;
                if (ZipAndAttachFile != null)
                {
                    ZipAndAttachFile.Error = value;
                }
            }
        }

        [JsonIgnore]
        public ZipAndAttachFile ZipAndAttachFile { get; private set; }

        /// <summary>
        /// For the JSON lists: a listed file is complete unless the list says otherwise.
        /// </summary>
        public InputUploadingTask()
        {
            Completed = true;
        }

        public InputUploadingTask(string filePath, bool delete, bool completed, bool error = false)
        {
            FilePath = filePath;
            Delete = delete;
            Completed = completed;
            Error = error;
        }

        public InputUploadingTask(ZipAndAttachFile zipAndAttachFile, bool delete, bool completed, bool error = false)
            : this(zipAndAttachFile.ZipFilePath, delete, completed)
        {
            ZipAndAttachFile = zipAndAttachFile;
            Error = error;
        }
    }
}
