using System;
using System.Collections.Generic;

namespace LicenseManagerLib.Model.License
{
    /// <summary>
    /// A licence as the licence server lists it for the signed-in user.
    /// </summary>
    public class RemoteLicense
    {
        public long Id { get; set; }
        public List<string> Products { get; set; } = new List<string>();
        public string ProtectionTypeName { get; set; } = "";
        public ProtectionType ProtectionType => ProtectionTypeConverter.FromString(ProtectionTypeName);
        public string LicenseType { get; set; } = "";
        public string ContainerType { get; set; } = "";
        public bool IsContainer { get; set; }
        public RemoteStatus RemoteStatus { get; set; }
        /// <summary>True when the licence is bound to a volume or dongle, whose id is KeyId.</summary>
        public bool Bind { get; set; }
        public string KeyId { get; set; } = "";
        /// <summary>End of the licence; null for an unlimited one.</summary>
        public DateTime? ExpirationDate { get; set; }
        /// <summary>Term of the licence as the server writes it, e.g. "12 m".</summary>
        public string Duration { get; set; } = "";
        public string MaintenanceDuration { get; set; } = "0 d";
        public string MaintenanceStatus { get; set; } = "";
        /// <summary>"name=value" items split by PublicConstants.GETCLIENTLICS_ADDITIONALDATA_SEPARATOR.</summary>
        public string AdditionalData { get; set; } = "";

        public bool IsUnlimited => ExpirationDate == null;

        public bool IsExpired()
        {
            return !IsUnlimited && ExpirationDate.Value < DateTime.Now;
        }

        /// <summary>
        /// Whole days left until the end date, e.g. "12 days".
        /// </summary>
        public string CalcRemaining => IsUnlimited ? "unlimited"
            : Math.Max(0, (int)Math.Ceiling((ExpirationDate.Value - DateTime.Now).TotalDays)) + " days";
    }
}
