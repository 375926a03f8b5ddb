/*
 * Maps a machine-group text to a background brush for WPF bindings, matching three known groups
 * and falling back to a transparent brush for anything else. Conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ProjectsLib.Converters
{
    public class MachineGroupToColorConverter : IValueConverter
    {
        /// <summary>
        /// Public fields, so a caller can swap a brush per converter instance before binding uses
        /// it.
        /// </summary>
        public Brush MillingColor = (Brush)new BrushConverter().ConvertFromString("#d5e5e4");
        public Brush LatheColor = (Brush)new BrushConverter().ConvertFromString("#e5d5de");
        public Brush RobotColor = (Brush)new BrushConverter().ConvertFromString("#e5dcd5");
        public Brush DefaultColor = Brushes.Transparent;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {         
            string val = value as string;
            // Non-string or null values become null here and fall to the default. Input is
            // lowercased and trimmed, so " Milling " returns MillingColor.
            switch (val?.ToLower().Trim())
            {
                case "milling":
                    return MillingColor;
                case "lathemilling":
                    return LatheColor;
                case "robot":
                    return RobotColor;
                default: return DefaultColor;
            }
        }
        /// <summary>
        /// Binding back to the source is not supported and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
