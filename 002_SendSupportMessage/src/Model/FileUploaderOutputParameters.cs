using System.Collections.Generic;
using Newtonsoft.Json;

namespace SendSupportMessage.Model
{
    /// <summary>
    /// The argument file of the uploader (SCFileUploader.exe): the server and the files to send.
    /// </summary>
    public class FileUploaderOutputParameters
    {
        [JsonProperty("ServerURL")]
        public string ServerURL { get; internal set; }

        [JsonProperty("UploadTaskList")]
        public List<OutputUploadingTask> UploadTaskList { get; internal set; }

        public FileUploaderOutputParameters(string serverURL, List<OutputUploadingTask> uploadTaskList)
        {
            ServerURL = serverURL;
            UploadTaskList = uploadTaskList;
        }
    }
}
