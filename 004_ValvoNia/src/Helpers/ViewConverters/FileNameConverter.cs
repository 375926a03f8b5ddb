/*
 * WPF one-way converter that shows only the file-name part of a bound path, for example "a.txt"
 * for a full path ending in that name.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace ValvoNia.Helpers.ViewConverters
{
    public class FileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetFileName((string) value);
        }

        /// <summary>
        /// Public and static so presenters can reuse it; a path that Path.GetFileName rejects with
        /// ArgumentException shows as empty text.
        /// </summary>
        public static string GetFileName(string path)
        {
            try
            {
                return Path.GetFileName(path);
            }
            catch (ArgumentException)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
