/*
 * Holds the fields that support and postprocessor requests share, and checks the reply-to email.
 */
using Microsoft.Win32;
using SendSupportMessageLocalization.Properties;
using System;
using System.Text.RegularExpressions;

namespace SendSupportMessage.Model
{
    public abstract class Request
    {
        private readonly string REGEXP_EMAIL_VALIDATOR = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public string Revision { get; set; }

        public string DistribId { get; set; }

        public string Email { get; set; }

        public RequestType Type { get; set; }

        public int LicId { get; set; }


        public bool IsValidEmail()
        {
            if ((Email == null) || (Email.Length == 0))
            {
                return false;
            }

            if (IsCAMDomain() && App.IsUserLoggedInEmailFromCAMDomain)
            {
                return true;
            }

            if (IsCAMDomain())
            {
                return false;
            }

            return Regex.IsMatch(Email, REGEXP_EMAIL_VALIDATOR, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Lower-cases the address, so the suffix test ignores case.
        /// </summary>
        public bool IsCAMDomain()
        {
            return (Email != null) && (Email.ToLower().EndsWith("@sprutcam.com") || Email.ToLower().EndsWith("@draratro.com"));
        }
    }
}
