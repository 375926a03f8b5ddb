/*
 * Base for the request presenters. It supplies PropertyChanged and the email validation flag that
 * subclasses check in their indexers.
 */
using System.ComponentModel;

namespace SendSupportMessage.Model.Presenters
{
    public abstract class RequestPresenter : INotifyPropertyChanged
    {
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;



        public bool EmailValidationEnabled { get; set; } = false;


        /// <summary>
        /// nameof gives just "Email", so this notification fits any subclass that exposes an Email
        /// property, not only SupportRequestPresenter.
        /// </summary>
        public void EnableMailValidation()
        {
            EmailValidationEnabled = true;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Model.Presenters.SupportRequestPresenter.Email)));
        }
    }
}
