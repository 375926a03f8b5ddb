using System.Globalization;
using SCFileUploaderLocalization.Properties;

namespace ValvoNiaLocalization
{
    public class Localization
    {
        /// <summary>
        /// The culture in which SCFileUploaderLocalization.Properties.Strings gives its texts.
        /// </summary>
        public static void SetLocalizationCulture(CultureInfo culture)
        {
            Strings.Culture = culture;
        }
    }
}
