/*
 * Holds the robot-machine form selections, each as an enum value plus the presenter object bound
 * to a selection list. The IDataErrorInfo indexer reports "value not selected" for a null
 * presenter, but only while ValidationEnabled is set. The property setters raise no change events.
 * RaiseRefreshed is the only path that notifies the UI, so enabling, disabling or clearing must go
 * through it for bound controls to update their values and error messages.
 */
using System.ComponentModel;
using SendSupportMessage.Model.Presenters.EnumPresenters;
using static SendSupportMessage.View.ChildPages.RobotMachine;
using RTKTask = SendSupportMessage.View.ChildPages.RobotMachine.RTKTask;

namespace SendSupportMessage.Model.Presenters
{
    public class RobotMachinePresenter : IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>
        /// Each enum property and its presenter are separate. Setting one does not update the
        /// other, and validation looks only at the presenters.
        /// </summary>
        public RTKTask RTKTask { get; set; }
        public RTKTaskPresenter RTKTaskPresenter { get; set; }
        public Machine.UnitInstalled LinearAxis { get; set; }
        public UnitInstalledPresenter LinearAxisPresenter { get; set; }
        public RobotAdditionalAxis RobotAdditionalAxis1 { get; set; }
        public RobotAdditionalAxisPresenter RobotAdditionalAxis1Presenter { get; set; }
        public RobotAdditionalAxis RobotAdditionalAxis2 { get; set; }
        public RobotAdditionalAxisPresenter RobotAdditionalAxis2Presenter { get; set; }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises one change event for each presenter property, so bindings re-read the values and
        /// query the indexer again for their error text.
        /// </summary>
        public void RaiseRefreshed()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RTKTaskPresenter)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(LinearAxisPresenter)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RobotAdditionalAxis1Presenter)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RobotAdditionalAxis2Presenter)));
        }
        #region IDataErrorInfo
        /// <summary>
        /// This is get-only and never assigned in this class, so it always stays null; per-field
        /// errors come from the indexer instead.
        /// </summary>
        public string Error { get; }
        public bool ValidationEnabled { get; set; }

        /// <summary>
        /// Example: with ValidationEnabled true and RTKTaskPresenter null, the "RTKTaskPresenter"
        /// key returns MsgValueIsNotSelected. Once a presenter is chosen, or while validation is
        /// off, the result is an empty string, which bindings treat as no error. Unknown column
        /// names always return an empty string.
        /// </summary>
        public string this[string columnName] =>  columnName switch
                                                  {
                                                      nameof(RTKTaskPresenter) => ValidationEnabled && RTKTaskPresenter == null ? 
                                                                                      SendSupportMessageLocalization.Properties.Strings.MsgValueIsNotSelected : 
                                                                                      string.Empty
                                                      ,
                                                      nameof(LinearAxisPresenter) => ValidationEnabled && LinearAxisPresenter == null ? 
                                                                                      SendSupportMessageLocalization.Properties.Strings.MsgValueIsNotSelected : 
                                                                                      string.Empty
                                                      ,
                                                      nameof(RobotAdditionalAxis1Presenter) => ValidationEnabled && RobotAdditionalAxis1Presenter == null ? 
                                                                                      SendSupportMessageLocalization.Properties.Strings.MsgValueIsNotSelected : 
                                                                                      string.Empty
                                                      ,
                                                      nameof(RobotAdditionalAxis2Presenter) => ValidationEnabled && RobotAdditionalAxis2Presenter == null ? 
                                                                                      SendSupportMessageLocalization.Properties.Strings.MsgValueIsNotSelected : 
                                                                                      string.Empty
                                                      ,
                                                      _ => string.Empty
                                                  };
        public void EnableErrorValidation()
        {
            // The flag is set before the refresh so the re-queried indexer already sees validation
            // turned on.
            ValidationEnabled = true;
            RaiseRefreshed();
        }

        public void DisableErrorValidation()
        {
            // Turning validation off and refreshing clears every "not selected" message at once.
            ValidationEnabled = false;
            RaiseRefreshed();
        }

        #endregion
        /// <summary>
        /// Clear all fields and disable validation
        /// </summary>
        public void ClearFields()
        {
            RTKTaskPresenter = null;
            LinearAxisPresenter = null;
            RobotAdditionalAxis1Presenter = null;
            RobotAdditionalAxis2Presenter = null;
            // The presenters are nulled first and validation is then disabled. The single refresh
            // shows the empty selections without flagging them as errors.
            DisableErrorValidation();
        }
    }
}
