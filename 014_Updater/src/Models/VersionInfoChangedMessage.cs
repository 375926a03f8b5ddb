/*
 * Messenger payload announcing a new VersionInfo value to its recipients.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Updater.Models
{
    public sealed class VersionInfoChangedMessage : ValueChangedMessage<VersionInfo>
    {
        public VersionInfoChangedMessage(VersionInfo value) : base(value){}
    }
}
