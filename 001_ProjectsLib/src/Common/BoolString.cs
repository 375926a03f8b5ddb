using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace ProjectsLib.Common
{
    /// <summary>
    /// A filter value that can be checked: Value is what the server knows, Label what the lists
    /// show. Checking it, directly or through the Check command of its menu item, runs OnCheck.
    /// </summary>
    public class BoolString : INotifyPropertyChanged
    {
        private string label;
        private bool isChecked;
        private bool enabled = true;

        public event PropertyChangedEventHandler? PropertyChanged;

        public BoolString(string value, Action<BoolString>? onCheck = null)
        {
            Value = value;
            label = value;
            OnCheck = onCheck;
            Check = new RelayCommand(() => Checked = true);
        }

        public string Value { get; }
        public Action<BoolString>? OnCheck { get; set; }
        public ICommand? Check { get; set; }

        public string Label
        {
            get => label;
            set { label = value; Changed(); }
        }

        public bool Enabled
        {
            get => enabled;
            set { enabled = value; Changed(); }
        }

        /// <summary>
        /// OnCheck runs when the value turns from unchecked to checked.
        /// </summary>
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                Changed();
                if (value)
                {
                    OnCheck?.Invoke(this);
                }
            }
        }

        public override string ToString() => Value;

        private void Changed([CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public static class BoolStringExtensions
    {
        public static ObservableCollection<BoolString> GetCheckedItems(this ObservableCollection<BoolString> values)
        {
            return new ObservableCollection<BoolString>(values.Where(v => v.Checked));
        }

        public static ObservableCollection<BoolString> GetUnCheckedItems(this ObservableCollection<BoolString> values)
        {
            return new ObservableCollection<BoolString>(values.Where(v => !v.Checked));
        }
    }
}
