/*
 * Converter for an activate button's enabled state. A null value gives true. A license presenter
 * that is neither active nor locked defers to CanActivate. Anything else gives false, including an
 * exception thrown by that call. ConvertBack always returns false.
 */
using LicenseManagerGUI.Model.Presenters;
using System;
using System.Windows.Data;

namespace LicenseManagerGUI.Helpers.ViewConverters
{
	public class BtnActivateEnabledConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return true;
			try
			{
				var license = value as LicensePresenter;
				if (license != null)
				{
					if (!license.IsActive && !license.IsLocked)
						return license.CanActivate();
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return false;
		}
	}
}
