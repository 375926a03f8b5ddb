/*
 * Maps an upload Status value to its localized display text from the Strings resources for WPF
 * bindings. Converting back is not supported.
 */
using ValvoNia.Model;
using SCFileUploaderLocalization.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValvoNia.Helpers.ViewConverters
{
    class FileStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed Status; null or another type throws on this unboxing
            // cast.
            return DisplayStatus((Status)value);
        }

        public static string DisplayStatus(Status status)
        {
            switch (status)
            {
                case Status.Ready:
                    return Strings.StatusReady;
                case Status.Uploading:
                    return Strings.StatusUploading;
                case Status.Completed:
                    return Strings.StatusCompleted;
                case Status.Cancelled:
                    return Strings.StatusCancelled;
                case Status.Error:
                    return Strings.StatusError;
                // A value outside the five listed cases, such as an undefined integer cast to
                // Status, shows the fixed, non-localized "Unknown".
                default:
                    return "Unknown";
            }            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
