using System.Collections.Generic;

namespace LicenseManagerLib.Model.License
{
    /// <summary>
    /// A licence file on this machine as the native licence library read it.
    /// </summary>
    public class LocalLicense
    {
        public long Id { get; set; }
        public string FileName { get; set; } = "";
        public LocalStatus LocalStatus { get; set; } = LocalStatus.UNKNOWN_LICENSE;
        public bool IsActive { get; set; }
        /// <summary>Protection type as the licence names it, e.g. "Software".</summary>
        public string ProtectionTypeName { get; set; } = "";
        public ProtectionType ProtectionType => ProtectionTypeConverter.FromString(ProtectionTypeName);
        public string LicenseType { get; set; } = "";
        public string ContainerType { get; set; } = "";
        /// <summary>Serial number of the dongle the licence is written for.</summary>
        public string SN { get; set; } = "";
        /// <summary>Id of the volume or dongle the licence is bound to.</summary>
        public string KeyId { get; set; } = "";
        /// <summary>Days left, "-1" when there is nothing to warn of.</summary>
        public string WarningTime { get; set; } = "-1";
    }

    public class CAMLicense : LocalLicense
    {
        public List<string> Products { get; set; } = new List<string>();
    }

    public class ContainerLicense : LocalLicense
    {
    }
}
