using System.Globalization;
using LicenseManagerLocalizer.Properties;

namespace LicenseManagerLocalizer
{
    public class Localization
    {
        /// <summary>
        /// The localized label of a word such as "days", "months" or "unlimited": the text of the
        /// Strings resource "Label" + the word in title case (LabelDays). A word with no label is given
        /// back as it is.
        /// </summary>
        public static string GetLocalizedString(string word)
        {
            if (string.IsNullOrEmpty(word))
                return word;
            string name = "Label" + char.ToUpper(word[0], CultureInfo.InvariantCulture) + word.Substring(1).ToLowerInvariant();
            return Strings.ResourceManager.GetString(name, Strings.Culture) ?? word;
        }
    }
}
