/*
 * Turns a reserved name into its display text for WPF bindings, using the product name of the
 * current distribution. Convert reads only the binding parameter and ignores the bound value; a
 * null parameter or any exception gives an empty string. The shared matching against
 * DistNamePatters is done by ReservedNameConverter.
 */
using LicenseManagerLib.Model.Common;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LicenseManagerGUI.Helpers.ViewConverters
{
    class DistNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return "";
            }

            try
            {
                return ConvertReservedName(parameter.ToString());
            }
            catch (Exception) { }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }

        /// <summary>
        /// Gives "" for null input. Russian builds use the title constant; other builds use the
        /// plain product name.
        /// </summary>
        public static string ConvertReservedName(string s)
        {
            if (s == null)
            {
                return "";
            }

            string camName = "";
            if (PublicConstants.IsRuDist)
            {
                camName = PublicConstants.CAM_NAME_TITLE;
            }
            else
            {
                camName = PublicConstants.CAM_NAME;
                // The numeric version text is removed from the product name, so a name with the
                // version embedded is shown without it.
                string versionName = PublicConstants.INNER_CAM_VERSION.ToString() ?? "";
                if (!camName.IsNullOrEmpty() && camName.Contains(versionName))
                {
                    camName = camName.Replace(versionName, "").Trim();
                }
            }

            return ReservedNameConverter.ConvertReservedName(s, camName, ReservedNameConverter.DistNamePatters);
        }
    }
}
