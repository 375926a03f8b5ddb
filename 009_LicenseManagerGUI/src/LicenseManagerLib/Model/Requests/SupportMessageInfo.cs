/*
 * Carries a message text for a licence id, a reply address and a flag.
 */
namespace LicenseManagerLib.Model.Requests
{
    public class SupportMessageInfo
    {
        public long licId { get; set; }
        public string replyTo { get; set; } = "";
        public bool setMailDefault { get; set; }
        public string message { get; set; } = "";
    }
}
