/*
 * Each text is a static property that looks up its resource on every read, so a new Culture takes
 * effect at the next read.
 */
using System.Globalization;
using System.Resources;

namespace SCFileUploaderLocalization.Properties
{
    /// <summary>
    /// The texts of Strings.resx beside this file, in Culture (the current UI culture when null).
    /// </summary>
    public class Strings
    {
        /// <summary>
        /// The base name must match the embedded resource's name, or the lookups throw
        /// MissingManifestResourceException.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager("SCFileUploaderLocalization.Properties.Strings", typeof(Strings).Assembly);

        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// A key missing from Strings.resx gives null.
        /// </summary>
        public static string StatusReady => ResourceManager.GetString(nameof(StatusReady), Culture);
        public static string StatusUploading => ResourceManager.GetString(nameof(StatusUploading), Culture);
        public static string StatusCompleted => ResourceManager.GetString(nameof(StatusCompleted), Culture);
        public static string StatusCancelled => ResourceManager.GetString(nameof(StatusCancelled), Culture);
        public static string StatusError => ResourceManager.GetString(nameof(StatusError), Culture);
    }
}
