using System;

namespace LicenseManagerLib.Model.License
{
    public class ProtectionTypeConverter
    {
        /// <summary>
        /// Reads a protection type from its text, ignoring case, spaces and underscores, by the start of
        /// the text: "Software (portable)" gives Soft, "Named user" NAMED_USER; anything else Unknown.
        /// </summary>
        public static ProtectionType FromString(string text)
        {
            string value = (text ?? "").ToLower().Replace(" ", "").Replace("_", "");
            foreach (ProtectionType type in Enum.GetValues(typeof(ProtectionType)))
            {
                if (type != ProtectionType.Unknown && value.StartsWith(type.ToString().ToLower().Replace("_", "")))
                    return type;
            }
            return ProtectionType.Unknown;
        }
    }
}
