/*
 * Converts between bool and WPF Visibility, mapping false to Collapsed and not Hidden.
 */
using System;
using System.Windows;

namespace ProjectsLib.Extentions
{
    /// <summary>
    /// Extention class for boolean values
    /// </summary>
    public static class BooleanVisibilityExtention
    {
        public static Visibility ToVisibility(this bool val)
        {
            if (val)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
        /// <summary>
        /// Both Hidden and Collapsed give false, so Hidden round-trips to Collapsed.
        /// </summary>
        public static bool ToBoolean(this Visibility val)
        {
            return val.Equals(Visibility.Visible);
        }
    }
}
