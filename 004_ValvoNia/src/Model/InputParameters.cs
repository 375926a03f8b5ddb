/*
 * Shape of the JSON input: a server address plus the upload task list, filled by Newtonsoft.Json
 * through internal setters.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValvoNia.Model
{
    public class InputParameters
    {
        [JsonProperty("ServerURL")]
        public string ServerURL { get; internal set; }       
        [JsonProperty("UploadTaskList")]
        public List<UploadingTask> UploadTaskList { get; internal set; }       
    }
}
