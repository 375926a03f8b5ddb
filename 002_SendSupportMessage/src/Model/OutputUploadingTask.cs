/*
 * Describes one upload job: the source file, its target, and whether to delete the file
 * afterwards, serialized to JSON under lowercase names. The second constructor takes the path and
 * the delete flag from an InputUploadingTask and pairs them with a target.
 */
using Newtonsoft.Json;

namespace SendSupportMessage.Model
{
    public class OutputUploadingTask
    {
        [JsonProperty("filePath")]
        public string FilePath { get; internal set; }

        [JsonProperty("target")]
        public string Target { get; internal set; }

        [JsonProperty("delete")]
        public bool Delete { get; internal set; }


        public OutputUploadingTask(string filePath, string target, bool delete)
        {
            FilePath = filePath;
            Target = target;
            Delete = delete;
        }

        public OutputUploadingTask(InputUploadingTask inputUploadingTask, string target)
        {
            FilePath = inputUploadingTask.FilePath;
            Target = target;
            Delete = inputUploadingTask.Delete;
        }
    }
}
