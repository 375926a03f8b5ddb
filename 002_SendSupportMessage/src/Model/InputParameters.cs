/*
 * Plain settable properties that a JSON reader fills by name; nothing here checks the values or
 * links them to each other.
 */
using System.Collections.Generic;

namespace SendSupportMessage.Model
{
    /// <summary>
    /// The start parameters that the CAM program writes to the JSON file given by /input=.
    /// </summary>
    public class InputParameters
    {
        public string ServerURL { get; set; }

        public string CAMName { get; set; }

        public string AppVersion { get; set; }

        public string Revision { get; set; }

        public string DistribID { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// An int has no null, so this reads 0 when the JSON gives no value.
        /// </summary>
        public int LicId { get; set; }

        public string GeneratedTempDir { get; set; }

        public bool SelectSupportRequestType { get; set; }

        public bool DisableMessageLimits { get; set; }

        public bool DisableMessageValidation { get; set; }

        public bool Crash { get; set; }

        public string UserEmailFileName { get; set; }

        public string ZipAndAttachFileListFileName { get; set; }

        public string CheckUpdatesFileName { get; set; }

        public string UpdaterExeFileName { get; set; }

        /// <summary>
        /// Starts as an empty list, so input without this field still gives a list to walk.
        /// </summary>
        public List<InputUploadingTask> AttachedFileList { get; set; } = new List<InputUploadingTask>();
    }
}
