/*
 * Describes one installable module as built by IniParser.LoadModuleFromManifest: version, MD5
 * hash, extracted and download sizes, download link, local path and build timestamp.
 */
using System;

namespace CommonLibrary.Models
{
    public class RemoteModule
    {
        public string Name { get; set; }    
        public string Version { get; set; } 
        public long Size { get; set; }      
        public long ExtractedSize { get; set; } 
        public string Url { get; set; } = "";         
        public string Hash { get; set; } = "";         
        public string FullPath { get; set; } 
        public string TimestampStr { get; set; } = "";
    }
}
