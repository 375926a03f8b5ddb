/*
 * Holds the lathe-specific selections and reports a missing value for each of the four through
 * IDataErrorInfo. One ValidationEnabled flag gates all four checks. The setters raise nothing, so
 * RaiseRefreshed re-announces all four properties. The validation toggles and ClearFields end with
 * it, which pushes changed values and error states to the view.
 */
using SendSupportMessage.Model.Presenters.EnumPresenters;
using SendSupportMessageLocalization.Properties;
using System.ComponentModel;
using static SendSupportMessage.Model.Machine;

namespace SendSupportMessage.Model.Presenters
{
    public class LatheMachinePresenter : IDataErrorInfo, INotifyPropertyChanged
    {
        public UnitInstalledPresenter DriveUnitsPresenter { get; set; }

        public UnitInstalledPresenter AxisYPresenter { get; set; }

        public UnitInstalledPresenter CounterSpindlePresenter { get; set; }

        public RevolversInstalledPresenter RevolversInstalledPresenter { get; set; }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaiseRefreshed()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(DriveUnitsPresenter)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(AxisYPresenter)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CounterSpindlePresenter)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RevolversInstalledPresenter)));
        }


        public string Error { get; }

        /// <summary>
        /// Starts false, so an untouched form shows no errors until validation is enabled.
        /// </summary>
        public bool ValidationEnabled { get; set; } = false;

        /// <summary>
        /// Returns "" for a valid or unchecked field. For example, with validation on and
        /// AxisYPresenter null, "AxisYPresenter" gives MsgValueIsNotSelected. With validation off
        /// it gives "", even though the value is missing.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                switch (columnName)
                {
                    case "DriveUnitsPresenter":
                        if (ValidationEnabled && DriveUnitsPresenter == null)
                        {
                            result = Strings.MsgValueIsNotSelected;
                        }
                        break;
                    case "AxisYPresenter":
                        if (ValidationEnabled && AxisYPresenter == null)
                        {
                            result = Strings.MsgValueIsNotSelected;
                        }
                        break;
                    case "CounterSpindlePresenter":
                        if (ValidationEnabled && CounterSpindlePresenter == null)
                        {
                            result = Strings.MsgValueIsNotSelected;
                        }
                        break;
                    case "RevolversInstalledPresenter":
                        if (ValidationEnabled && RevolversInstalledPresenter == null)
                        {
                            result = Strings.MsgValueIsNotSelected;
                        }
                        break;
                }
                return result;
            }
        }

        public void EnableErrorValidation()
        {
            ValidationEnabled = true;
            RaiseRefreshed();
        }

        public void DisableErrorValidation()
        {
            ValidationEnabled = false;
            RaiseRefreshed();
        }

        /// <summary>
        /// Nulls every selection, then disables validation. The refresh inside
        /// DisableErrorValidation clears the controls and their error marks in one pass.
        /// </summary>
        public void ClearFields()
        {
            DriveUnitsPresenter = null;
            AxisYPresenter = null;
            CounterSpindlePresenter = null;
            RevolversInstalledPresenter = null;
            DisableErrorValidation();
        }
    }

}
