/*
 * Defines the JSON shapes for archiving input: a list of zip jobs plus plain file paths. Each zip
 * job names its archive path and its contents, given by file name, type and extension filter.
 * Completed, Error and Cancelled start false and hold the job's state, and AttachedFile.Error
 * reads Error.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;

namespace SendSupportMessage.Model
{
    internal class InputZipAndAttachFileList
    {
        [JsonProperty("ZipAndAttachFileList")]
        public List<ZipAndAttachFile> ZipAndAttachFileList { get; internal set; }

        [JsonProperty("AttachFileList")]
        public List<string> AttachFileList { get; internal set; }
    }


    public class ZipAndAttachFile
    {
        [JsonProperty("zipFilePath")]
        public string ZipFilePath { get; internal set; }

        [JsonProperty("content")]
        public List<ZipContent> content { get; internal set; }

        public bool Completed { get; internal set; } = false;

        public bool Error { get; internal set; } = false;

        public bool Cancelled { get; set; } = false;
    }


    public class ZipContent
    {
        [JsonProperty("filename")]
        public string Filename { get; internal set; }

        [JsonProperty("type")]
        public string Type { get; internal set; }

        [JsonProperty("extfilter")]
        public string ExtFilter { get; internal set; }
    }
}
