/*
 * One file-upload request read from JSON: path, target, hash and delete flag. Each instance also
 * carries a fresh Id and a cancellation source that do not come from the JSON attributes.
 */
using Newtonsoft.Json;
using System;
using System.Threading;

namespace ValvoNia.Model
{
    public class UploadingTask
    {       
        [JsonProperty("filePath")]
        public string FilePath {  get; internal set; }
        [JsonProperty("target")]
        public string Target { get; internal set; }
        [JsonProperty("hash")]
        public string Hash { get; internal set; }
        [JsonProperty("delete")]
        public bool Delete { get; internal set; }
        public CancellationTokenSource cts { get; internal set; }
        public string Id { get; private set; }
        public UploadingTask()
        {
            // Each instance gets a new GUID, so two tasks read from identical JSON still have
            // different Ids.
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Compares content rather than Id, so duplicate requests match. The comparison is ordinal
        /// and case-sensitive and requires the exact same runtime type. A null Target, FilePath or
        /// Hash on this instance throws.
        /// </summary>
        public bool EqualsUploading(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }
            UploadingTask other = (UploadingTask)obj;
            return Target.Equals(other.Target) && FilePath.Equals(other.FilePath) && Hash.Equals(other.Hash);
        }

        /// <summary>
        /// Produces text such as "filePath: a.txt; target: jira:X; hash: h; delete: False; Id: …",
        /// with the bool in .NET's "True"/"False" form.
        /// </summary>
        public override string ToString()
        {
            string filePath = "filePath: " + FilePath;
            string target = "target: " + Target;
            string hash = "hash: " + Hash;
            string delete = "delete: " + Delete.ToString();
            string id = "Id: " + Id;
            return filePath + "; " +
                target + "; " +
                hash + "; " +
                delete + "; " +
                id;
        }
    }
}
