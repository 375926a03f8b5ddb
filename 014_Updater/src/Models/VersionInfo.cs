/*
 * Current, available-update and last-update version text, each nullable.
 */
namespace Updater.Models
{
    public class VersionInfo
    {
        public string? CurrentVersion { get; set; }
        public string? UpdateVersion { get; set; }
        public string? LastUpdate { get; set; }
    }
}
