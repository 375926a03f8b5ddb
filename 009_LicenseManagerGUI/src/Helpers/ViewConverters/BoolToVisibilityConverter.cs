/*
 * WPF converter that maps true to Visible, and false, null or any non-bool value to Collapsed.
 * ConvertBack always returns Visible, whatever the input.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LicenseManagerGUI.Helpers.ViewConverters
{
	public class BoolToVisibilityConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool result = false;
			try
			{
				if (value is bool)
					result = (bool)value;
				else if (value is bool?)
				{
					bool? tmpBool = (bool?)value;
					result = tmpBool.HasValue ? tmpBool.Value : false;
				}
			}
			catch (Exception)
			{
			}

			return result ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Visibility.Visible;
		}
	}
}
