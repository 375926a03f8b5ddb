/*
 * Messenger payload carrying a bool for whether the close button should be enabled.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Updater.Models
{
    public sealed class CloseButtonIsEnabledChangedMessage : ValueChangedMessage<bool>
    {
        public CloseButtonIsEnabledChangedMessage(bool value) : base(value){}
    }
}
