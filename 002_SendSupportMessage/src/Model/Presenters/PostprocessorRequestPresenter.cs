/*
 * Binds the postprocessor form to a PostprocessorRequest that it owns. Email, LicId, AppName and
 * MachineList forward straight to that request, so edits made through bindings land directly in
 * it. Only Email is validated, using Request.IsValidEmail and the EmailValidationEnabled flag
 * inherited from RequestPresenter. The forwarding setters raise nothing, so RaiseRefreshed must be
 * called to show changes made on the request.
 */
using SendSupportMessageLocalization.Properties;
using System.Collections.Generic;
using System.ComponentModel;

namespace SendSupportMessage.Model.Presenters
{
    public class PostprocessorRequestPresenter: RequestPresenter, IDataErrorInfo, INotifyPropertyChanged
    {
        public PostprocessorRequest PostprocessorRequest { get; } = new PostprocessorRequest();

        public string Email 
        {
            get
            {
                return PostprocessorRequest.Email;
            }
            set
            {
                PostprocessorRequest.Email = value;
            }
        }

        public int LicId
        {
            get
            {
                return PostprocessorRequest.LicId;
            }
            set
            {
                PostprocessorRequest.LicId = value;
            }
        }

        public string AppName
        {
            get
            {
                return PostprocessorRequest.AppName;
            }
            set
            {
                PostprocessorRequest.AppName = value;
            }
        }

        public List<Machine> MachineList 
        { 
            get
            {
                return PostprocessorRequest.MachineList;
            }
            set
            {
                PostprocessorRequest.MachineList = value;
            }
        }



        public string Error { get; }

        public bool MessageValidationEnabled { get; set; } = false;

        /// <summary>
        /// For example, with EmailValidationEnabled true and Email "abc", the column "Email" gives
        /// MsgIncorrectEmail; every other column gives "".
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if ((columnName == nameof(Email)) && EmailValidationEnabled && !PostprocessorRequest.IsValidEmail())
                {
                    result = Strings.MsgIncorrectEmail;
                }
                return result;
            }
        }

        /// <summary>
        /// Sets both flags and refreshes, so an email that is already empty or invalid is flagged
        /// at once.
        /// </summary>
        public void EnableErrorValidation()
        {
            EmailValidationEnabled = true;
            MessageValidationEnabled = true;
            RaiseRefreshed();
        }

        public void RaiseRefreshed()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Email)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(LicId)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppName)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineList)));
        }
    }
}
