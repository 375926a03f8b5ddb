/*
 * Decides whether one version string is newer by comparing only its four numeric parts.
 */
using System.Text.RegularExpressions;

namespace Updater.Services
{
    public class VersionsComparer
    {
        /// <summary>
        /// Checks if <paramref name="version1"/> is bigger than <paramref name="version2"/>
        /// </summary>
        /// <param name="version1"> Version number1 is supposed</param>
        /// <param name="version2"> Version number2 is supposed</param>
        public static bool CompareVersions(string version1, string version2)
        {
            var pattern = @"^\d+\.\d+\.\d+[\.\-][a-zA-Z]+\.\d+$";

            if (!Regex.IsMatch(version1, pattern))
            {
                throw new ArgumentException("Argument " + version1 + " does not match the pattern d.d.d.a-zA-Z.d");
            }

            if (!Regex.IsMatch(version2, pattern))
            {
                throw new ArgumentException("Argument " + version2 + " does not match the pattern d.d.d.a-zA-Z.d");
            }

            var intVersion1 = Regex.Replace(version1, "[\\.\\-][a-zA-Z]+", "").Split('.');
            var intVersion2 = Regex.Replace(version2, "[\\.\\-][a-zA-Z]+", "").Split('.');

            // Numbers are compared left to right and the first difference decides; against
            // "1.2.3.rc.4" the example above returns true at the fourth part, and equal versions
            // return false.
            for (int i = 0; i < intVersion1.Length; i++)
            {
                if (int.Parse(intVersion1[i]) > int.Parse(intVersion2[i]))
                {
                    return true;
                }
                if (int.Parse(intVersion1[i]) < int.Parse(intVersion2[i]))
                {
                    return false;
                }
            }
            return false;
        }
    }
}
