/*
 * Messenger payload carrying a bool for whether the release-notes button should be enabled.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Updater.Models
{
    public sealed class ReleaseNotesButtonIsEnabledChangedMessage : ValueChangedMessage<bool>
    {
        public ReleaseNotesButtonIsEnabledChangedMessage(bool value) : base(value){}
    }
}
