/*
 * Adapts one SupportRequest for a data-bound form. Each property reads and writes straight through
 * to that request object without raising change events. The IDataErrorInfo indexer reports email
 * and message errors using the request's own checks, gated by separate enable flags.
 * EnableErrorValidation, EnableMsgValidation and RaiseRefreshed raise the change events that make
 * bound controls re-read values and error texts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessage.Model.Presenters
{
    public class SupportRequestPresenter : RequestPresenter, IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once with the presenter and get-only, so every forwarding property below works
        /// on this same instance.
        /// </summary>
        public SupportRequest SupportRequest { get; } = new SupportRequest();
        public string Email
        {
            get
            {
                return SupportRequest.Email;
            }
            set
            {
                SupportRequest.Email = value;
            }
        }

        public string Message
        {
            get
            {
                return SupportRequest.Message;
            }
            set
            {
                SupportRequest.Message = value;
            }
        }

        public int LicId
        {
            get
            {
                return SupportRequest.LicId;
            }
            set
            {
                SupportRequest.LicId = value;
            }
        }

        public string AppName
        {
            get
            {
                return SupportRequest.AppName;
            }
            set
            {
                SupportRequest.AppName = value;
            }
        }

        public string AppVersion
        {
            get
            {
                return SupportRequest.AppVersion;
            }
            set
            {
                SupportRequest.AppVersion = value;
            }
        }

        public string DistribId
        {
            get
            {
                return SupportRequest.DistribId;
            }
            set
            {
                SupportRequest.DistribId = value;
            }
        }

        public string Revision
        {
            get
            {
                return SupportRequest.Revision;
            }
            set
            {
                SupportRequest.Revision = value;
            }
        }

        /// <summary>
        /// The setter replaces the list reference stored in the request; it does not copy the
        /// items.
        /// </summary>
        public List<AttachedFile> AttachedFilesList
        {
            get
            {
                return SupportRequest.AttachedFilesList;
            }
            set
            {
                SupportRequest.AttachedFilesList = value;
            }
        }

        #region IDataErrorInfo interface

        /// <summary>
        /// This is get-only and never assigned here, so it stays null; per-field errors come from
        /// the indexer.
        /// </summary>
        public string Error { get; }
        /// <summary>
        /// Kept on the presenter rather than on SupportRequest, but still included in
        /// RaiseRefreshed.
        /// </summary>
        public string UpdaterExeFileName { get; set; }
        public bool MessageValidationEnabled { get; set; }

        /// <summary>
        /// An error appears only when the matching flag is on and the request's check fails. Until
        /// validation is enabled, an invalid email or too-short message shows no error; unknown
        /// names always return an empty string.
        /// </summary>
        public string this[string columnName] =>  columnName switch
                                                  {
                                                      nameof(Email) => EmailValidationEnabled && !SupportRequest.IsValidEmail() ? Strings.MsgIncorrectEmail : string.Empty,
                                                      nameof(Message) => MessageValidationEnabled && !SupportRequest.IsValidMessage() ? Strings.MsgRequiredChars : string.Empty,
                                                      _ => string.Empty
                                                  };

        /// <summary>
        /// Enable field validation
        /// </summary>
        public void EnableErrorValidation()
        {
            // Both flags are set before the refresh so the indexer, queried again, reports both
            // fields in one pass.
            EmailValidationEnabled = true;
            MessageValidationEnabled = true;
            RaiseRefreshed();
        }

        /// <summary>
        /// Enable message field validation
        /// </summary>
        public void EnableMsgValidation()
        {
            // Only the message field gets a change event, so the email field is not re-validated
            // or flagged by this call.
            MessageValidationEnabled = true;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Message)));
        }

        #endregion

        /// <summary>
        /// Notify about changes of presenter's properties
        /// </summary>
        public void RaiseRefreshed()
        {
            // Each event makes bindings re-read that property and query the indexer again for its
            // error text.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Email)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Message)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(UpdaterExeFileName)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(AttachedFilesList)));
        }
    }
}
