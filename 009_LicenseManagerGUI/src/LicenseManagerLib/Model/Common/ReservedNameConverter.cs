using System.Text.RegularExpressions;

namespace LicenseManagerLib.Model.Common
{
    public class ReservedNameConverter
    {
        /// <summary>
        /// Words that texts use for the program's name: "%s", and "CAM" as a whole word.
        /// </summary>
        public static readonly string[] DistNamePatters = { "%s", "CAM" };

        /// <summary>
        /// Puts the distribution's program name in place of each pattern that stands as a whole word:
        /// "Run CAM" gives "Run DornezoCAM"; "DornezoCAM" itself stays.
        /// </summary>
        public static string ConvertReservedName(string text, string camName, string[] patterns)
        {
            foreach (string pattern in patterns)
            {
                text = Regex.Replace(text, @"(?<!\w)" + Regex.Escape(pattern) + @"(?!\w)", camName.Replace("$", "$$"));
            }
            return text;
        }
    }
}
