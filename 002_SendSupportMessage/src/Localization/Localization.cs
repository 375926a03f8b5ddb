using System.Globalization;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessageLocalization
{
    public class Localization
    {
        /// <summary>
        /// The culture in which Properties.Strings gives its texts.
        /// </summary>
        public static void SetLocalizationCulture(CultureInfo culture)
        {
            Strings.Culture = culture;
        }
    }
}
