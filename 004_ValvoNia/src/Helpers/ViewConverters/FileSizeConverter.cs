/*
 * WPF one-way converter that reads a bound file's length from disk and formats it with
 * Common.BytesToString.
 */
using ValvoNia.Utils;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace ValvoNia.Helpers.ViewConverters
{
    class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetSize((string)value);
        }

        public static string GetSize(string path)
        {
            // Reads the file system on each call; a missing file makes FileInfo.Length throw
            // FileNotFoundException.
            var size = new FileInfo(path).Length;
            return Common.BytesToString(size);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
