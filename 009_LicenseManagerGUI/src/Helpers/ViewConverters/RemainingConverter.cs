/*
 * Localizes the unit word in a remaining-time string for WPF bindings. Only string values are
 * rewritten; other values, and strings that throw, are passed back unchanged.
 */
using LicenseManagerLocalizer;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace LicenseManagerGUI.Helpers.ViewConverters
{
    class RemainingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }

            try
            {
                if (value is string)
                {
                    return ConvertRemaining((string)value);
                }
            }
            catch (Exception) { }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public static string ConvertRemaining(string str)
        {
            // Matches the first run that starts with a letter or underscore rather than a digit,
            // then takes letters, digits, apostrophes and hyphens, so in "3 m" it matches "m".
            Regex rgx = new Regex(@"\w(?<!\d)[\w'-]*");
            Match match = rgx.Match(str.ToString());
            if (match.Success)
            {
                var val = match.Groups[0].Value;
                var searchValue = val;

                // The short unit "m" is looked up as "months", so "3 m" becomes "3 " followed by
                // the localized "months".
                if(val.Equals("m"))
                {
                    searchValue = "months";
                }

                return str.ToString().Replace(val, Localization.GetLocalizedString(searchValue));
            }

            return str;
        }
    }
}
