/*
 * Remote module extended with the installed version and timestamp it replaces.
 */
using CommonLibrary.Models;

namespace Updater.Models
{
    public class ModuleToUpdate: RemoteModule
    {
        public string OldVersion { get; set; }
        public string OldTimestamp { get; set; }
    }
}
