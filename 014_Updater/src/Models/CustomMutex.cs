/*
 * Holds a Mutex together with the name it is identified by.
 */
using System.Threading;

namespace Updater.Models
{
    public class CustomMutex
    {
        public string Name { get; set; }
        public Mutex Mutex { get; set; }
    }
}
