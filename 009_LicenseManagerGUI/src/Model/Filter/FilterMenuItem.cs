/*
 * Bindable model for one filter menu entry. Name is the lowercased filter type, which CustomFilter
 * matches against license text. The checked state is loaded from and saved to settings under the
 * type name, and the command forwards clicks to the shared callback.
 */
using LicenseManagerLib.Model.Settings;
using LicenseManagerLib.Model.User;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace LicenseManagerGUI.Model.Filter
{
	public class FilterMenuItem : INotifyPropertyChanged
	{
		private bool isChecked;

		public event PropertyChangedEventHandler PropertyChanged;
		public delegate void FilterCallBack(string text);

		public string Header { get; set; } = "";
		public string Name { get; set; } = "";


		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		public FilterMenuItem(FilterType type, string header, bool filterChecked, FilterCallBack callBack)
		{
			Name = type.ToString().ToLower();
			Header = header;
			Type = type;

			isChecked = Settings.LoadFilterValue(type.ToString(), filterChecked);

			Command = new FilterCommand(callBack);
		}

		public FilterType Type { get; set; }

		public ICommand Command { get; set; }

		/// <summary>
		/// Only the OnlyMy entry can hide itself: it is collapsed unless the current user is both
		/// authorized and an admin. The cast throws if User is not an AuthorizedUser.
		/// </summary>
		public Visibility Visible
		{
			get
			{
				if (Type == FilterType.OnlyMy)
				{
					if (!((AuthorizedUser)App.Instance.User).IsAuthorized || !App.Instance.User.IsAdmin)
					{
						return Visibility.Collapsed;
					}
				}
				return Visibility.Visible;
			}
		}

		public bool IsChecked
		{
			get => isChecked;
			// The setter persists the value immediately but raises no PropertyChanged, so bindings
			// update only after RaiseRefreshed.
			set
			{
				isChecked = value;
				Settings.SaveFilterValue(Type.ToString(), isChecked);
			}
		}

		public void RaiseRefreshed()
		{
			OnPropertyChanged(new PropertyChangedEventArgs("Description"));
			OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
			OnPropertyChanged(new PropertyChangedEventArgs("Visible"));
		}
	}
}
