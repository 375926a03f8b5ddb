/*
 * Models one machine the user enters: its type, names, comment and free key/value parameters. It
 * reports per-field errors to WPF through IDataErrorInfo. Each check is gated by a flag that
 * starts off, so empty fields show no error until EnableErrorValidation turns the checks on. The
 * auto-properties raise no notifications themselves. RaiseRefreshed announces every field at once,
 * and ClearFields and both validation toggles end with it, so bindings re-read the values and the
 * error text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SendSupportMessage.Model.Presenters.EnumPresenters;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessage.Model
{
    public class Machine : IDataErrorInfo, INotifyPropertyChanged
    {

        public enum MachineType
        {
            Milling,
            TurnMilling,
            Lathe,
            Robot,
            Other
        }

        public enum UnitInstalled
        {
            Installed,
            Empty
        }


        public string MachineName { get; set; }

        public string CncName { get; set; }

        public MachineType MType { get; set; }

        /// <summary>
        /// Validation checks this only for null, separately from MType.
        /// </summary>
        public object MTypePresenter { get; set; }

        public String Comment { get; set; }

        /// <summary>
        /// Must be non-null, because Clone and ClearFields use it without a check.
        /// </summary>
        public List<MachineParameter> MachineParameterList { get; set; }







        public class MachineParameter
        {
            public MachineParameter(string key, object value)
            {
                Key = key;
                Value = value;
            }

            /// <summary>
            /// Copies Key and the Value reference, so a mutable Value object stays shared between
            /// the copies.
            /// </summary>
            public MachineParameter(MachineParameter source)
            {
                Key = source.Key;
                Value = source.Value;
            }

            public string Key { get; internal set; }

            public object Value { get; internal set; }

            /// <summary>
            /// Formats as "Key: Value"; for example, key "Axes" with value 5 gives "Axes: 5". A
            /// null Value throws here.
            /// </summary>
            public override String ToString()
            {
                return Key + ": " + Value.ToString();
            }
        }

        public int RowIndex { get; set; }

        /// <summary>
        /// Makes a memberwise copy and then a new list of copied parameters, so adding or removing
        /// parameters on the clone leaves the source list intact. Strings and the presenter object
        /// stay shared.
        /// </summary>
        public object Clone()
        {
            object newMachine = this.MemberwiseClone();
            ((Machine)newMachine).MachineParameterList = MachineParameterList.ConvertAll(x => { return new MachineParameter(x); });
            return newMachine;
        }




        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the text fields to "" rather than null and drops the type selection, while MType
        /// keeps its value. Disabling validation last also raises the refresh, so the cleared
        /// values reach the view without error marks.
        /// </summary>
        public void ClearFields()
        {
            MachineName = "";
            CncName = "";
            Comment = "";
            MTypePresenter = null;

            MachineParameterList.Clear();
            DisableErrorValidation();
        }

        public void RaiseRefreshed()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineName)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CncName)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MType)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MTypePresenter)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Comment)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(MachineParameterList)));
        }

        public bool IsValidMachineName()
        {
            if ((MachineName == null) || (MachineName.Length == 0))
            {
                return false;    
            }

            return true;
        }

        public bool IsValidCncName()
        {
            if ((CncName == null) || (CncName.Length == 0))
            {
                return false;
            }

            return true;
        }


        public string Error { get; }

        public bool MachineNameValidationEnabled { get; set; } = false;

        public bool CncNameValidationEnabled { get; set; } = false;

        public bool MTypeValidationEnabled { get; set; } = false;

        /// <summary>
        /// WPF queries this for each bound property, and an empty string means no error. For
        /// example, with CncNameValidationEnabled true and CncName "", the column "CncName" gives
        /// MsgIncorrectCNCName; any unlisted column name gives "".
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;
                switch (columnName)
                {
                    case "MachineName":
                        if (MachineNameValidationEnabled && !IsValidMachineName())
                        {
                            result = Strings.MsgIncorrectMachineName;
                        }
                        break;
                    case "CncName":
                        if (CncNameValidationEnabled && !IsValidCncName())
                        {
                            result = Strings.MsgIncorrectCNCName;
                        }
                        break;
                    case "MTypePresenter":
                        if (MTypeValidationEnabled && MTypePresenter == null)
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
            MachineNameValidationEnabled = true;
            CncNameValidationEnabled = true;
            MTypeValidationEnabled = true;
            RaiseRefreshed();
        }

        public void DisableErrorValidation()
        {
            MachineNameValidationEnabled = false;
            CncNameValidationEnabled = false;
            MTypeValidationEnabled = false;
            RaiseRefreshed();
        }
    }
}
