using ProjectsLib.Properties;

namespace ProjectsLib.Localizer
{
    public static class StringsLocalizer
    {
        /// <summary>
        /// The text of the key in the program's resources for the current UI culture; a key that
        /// has no text there is shown as it is, and no key as nothing.
        /// </summary>
        public static string Localize(string? key)
        {
            return key == null ? "" : Resources.ResourceManager.GetString(key, Resources.Culture) ?? key;
        }
    }
}
