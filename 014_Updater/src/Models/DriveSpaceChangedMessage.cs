/*
 * Messenger payload carrying drive space details; DriveSpaceInfo keeps the drive name, required
 * space and free space as strings.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Updater.Models
{
    public class DriveSpaceChangedMessage : ValueChangedMessage<DriveSpaceInfo>
    {
        public DriveSpaceChangedMessage(DriveSpaceInfo value) : base(value){}
    }

    public class DriveSpaceInfo
    {
        public string DriveName { get; set; }
        public string RequiredSpace { get; set; }
        public string TotalFreeSpace { get; set; }
    }
}
