/*
 * Resolves a decimal locale identifier string to a CultureInfo. It asks the Win32 GetLocaleInfo
 * API for a text value of that locale, then matches that text against the NativeName of every
 * culture .NET knows.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ValvoNia.Helpers
{
    public class Kernel32Connector
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "GetLocaleInfo")]
        private static extern int GetLocaleInfo(int LCID, int LCType, StringBuilder buffer, int buflen);

        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        private static extern long GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer,
            UInt32 VolumeNameSize, ref UInt32 VolumeSerialNumber, ref UInt32 MaximumComponentLength,
            ref UInt32 FileSystemFlags, StringBuilder FileSystemNameBuffer, UInt32 FileSystemNameSize);

        public static CultureInfo GetCultureByLCID(string lcidString)
        {
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            StringBuilder buffer = new StringBuilder(256);
            int lcidLong;
            // Non-numeric input such as "en-US" returns null before any API call. Hex text such as
            // "0x0409" also fails, because int.TryParse reads decimal digits only.
            if (!(int.TryParse(lcidString, out lcidLong)))
                return null;
            int ret = GetLocaleInfo(lcidLong, 0x00000004, buffer, buffer.Capacity);
            // GetLocaleInfo returns 0 on failure, which yields null here.
            if (ret == 0)
                return null;
            // Takes the first culture whose NativeName equals the returned text, or null when none
            // matches.
            var targetCulture = cultures.FirstOrDefault(c => c.NativeName == buffer.ToString());            
            return targetCulture;
        }
    }
}
