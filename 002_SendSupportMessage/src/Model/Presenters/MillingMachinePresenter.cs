/*
 * Holds the milling axis selection and reports it as missing through IDataErrorInfo once
 * MillingAxesValidationEnabled is set. Only MillingAxesPresenter is validated; MillingAxes is only
 * announced by RaiseRefreshed.
 */
using SendSupportMessage.Model.Presenters.EnumPresenters;
using static SendSupportMessage.View.ChildPages.MillingMachine;
using SendSupportMessageLocalization.Properties;
using System.ComponentModel;

namespace SendSupportMessage.Model.Presenters
{
    public class MillingMachinePresenter : IDataErrorInfo, INotifyPropertyChanged
    {
        public MillingAxes MillingAxes { get; set; }

        public MillingAxesPresenter MillingAxesPresenter { get; set; }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaiseRefreshed()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MillingAxes)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MillingAxesPresenter)));
        }


        public string Error { get; }

        public bool MillingAxesValidationEnabled { get; set; } = false;

        /// <summary>
        /// Any column other than MillingAxesPresenter gives "". A null selection also gives ""
        /// while validation is off.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                if (columnName == nameof(MillingAxesPresenter))
                {
                    if (MillingAxesValidationEnabled && MillingAxesPresenter == null)
                    {
                        result = Strings.MsgValueIsNotSelected;
                    }
                }
                return result;
            }
        }

        public void EnableErrorValidation()
        {
            MillingAxesValidationEnabled = true;
            RaiseRefreshed();
        }

        public void DisableErrorValidation()
        {
            MillingAxesValidationEnabled = false;
            RaiseRefreshed();
        }

        /// <summary>
        /// Clears only the presenter, so MillingAxes keeps its value. Disabling validation
        /// afterwards raises the refresh, so the view drops the selection and its error mark.
        /// </summary>
        public void ClearFields()
        {
            MillingAxesPresenter = null;
            DisableErrorValidation();
        }
    }
}
