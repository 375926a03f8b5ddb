using System;
using System.Collections.Generic;
using System.IO;
using LicenseManagerLib.Controller.NativeConnector;

namespace LicenseManagerLib.Model.License
{
    /// <summary>
    /// One licence: its file on this machine, its entry on the licence server, or both.
    /// </summary>
    public class License
    {
        public LocalLicense LocalLicense { get; set; }
        public RemoteLicense RemoteLicense { get; set; }

        public long Id => LocalLicense != null ? LocalLicense.Id : RemoteLicense != null ? RemoteLicense.Id : 0;

        public LicenseSource LicenseSource
        {
            get
            {
                if (LocalLicense != null && RemoteLicense != null)
                    return LocalLicense.Id == RemoteLicense.Id ? LicenseSource.Both : LicenseSource.Invalid;
                if (LocalLicense != null)
                    return LicenseSource.Local;
                if (RemoteLicense != null)
                    return LicenseSource.Remote;
                return LicenseSource.New;
            }
        }

        /// <summary>The protection type's text; the server's when it knows the licence.</summary>
        public string ProtectionType => RemoteLicense != null ? RemoteLicense.ProtectionTypeName : LocalLicense != null ? LocalLicense.ProtectionTypeName : "";

        public string LicenseType => RemoteLicense != null ? RemoteLicense.LicenseType : LocalLicense != null ? LocalLicense.LicenseType : "";

        public string ContainerType => RemoteLicense != null ? RemoteLicense.ContainerType : LocalLicense != null ? LocalLicense.ContainerType : "";

        public bool IsExpired => (RemoteLicense != null && RemoteLicense.IsExpired())
            || (LocalLicense != null && LocalLicense.LocalStatus == LocalStatus.LICENSE_EXPIRED);

        public bool IsContainer()
        {
            return LocalLicense is ContainerLicense || (RemoteLicense != null && RemoteLicense.IsContainer);
        }

        public bool IsDealerLicense()
        {
            return LicenseType.ToLower().Contains("dealer");
        }

        public bool IsDownloaded()
        {
            return LocalLicense != null && File.Exists(LocalLicense.FileName);
        }

        /// <summary>
        /// False for an expired, invalid or unloaded licence, one the server does not offer, a local one
        /// the native library did not find available, a dongle licence without its dongle, an account
        /// licence without a signed-in user, and one bound to another volume or dongle.
        /// </summary>
        public bool CanBeActivated(Model.User.User user, List<Dongle.Dongle> dongles, string volumeSN)
        {
            if (IsExpired || LicenseSource == LicenseSource.Invalid || LicenseSource == LicenseSource.New)
                return false;
            if (RemoteLicense != null && RemoteLicense.RemoteStatus != RemoteStatus.AVAILABLE)
                return false;
            if (RemoteLicense == null && LocalLicense.LocalStatus != LocalStatus.LICENSE_AVAILABLE)
                return false;

            var kind = ProtectionTypeConverter.FromString(ProtectionType);
            string keyId = RemoteLicense != null ? RemoteLicense.KeyId : LocalLicense.KeyId;
            bool dongleConnected = dongles != null && dongles.Exists(d => d.Id.Equals(keyId) || (LocalLicense != null && d.Id.Equals(LocalLicense.SN)));
            if (kind == Model.License.ProtectionType.Dongle || kind == Model.License.ProtectionType.SEAT)
                return dongleConnected;
            if ((kind == Model.License.ProtectionType.NAMED_USER || kind == Model.License.ProtectionType.Account) && (user == null || !user.IsAuthorized))
                return false;
            if (RemoteLicense != null && RemoteLicense.Bind && kind != Model.License.ProtectionType.ONLINE)
                return keyId.Trim().Equals((volumeSN ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
            return true;
        }
    }
}
