/*
 * Exposes the StartOnEachRun setting as a bindable bool; StartEachRunParam reads and writes
 * Settings.StartOnEachRun directly and keeps no copy of its own.
 */
using LicenseManagerLib.Model.Settings;
using System.ComponentModel;

namespace LicenseManagerGUI.Model.StartEachRunCheckButton {
    public class StartEachRunCheckButton : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        public bool StartEachRunParam {
            get {
                return Settings.StartOnEachRun;
            }
            set {
                Settings.StartOnEachRun = value;
            }
        }
    }
}
