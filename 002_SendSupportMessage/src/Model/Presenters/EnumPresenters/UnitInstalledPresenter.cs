/*
 * Pairs a Machine.UnitInstalled value with localized text, found by using the enum's integer value
 * as a list index. ToString returns the same text so that bound lists show it.
 */
using System.Collections.Generic;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessage.Model.Presenters.EnumPresenters
{
    using static Machine;
    public class UnitInstalledPresenter
    {
        public string Description { get; private set; }
        public UnitInstalled Value { get; private set; }

        /// <summary>
        /// Index 0 holds the "installed" text and index 1 the "not installed" text, so the enum
        /// order must match. The strings are captured once when the class is first used.
        /// </summary>
        private static readonly List<string> UnitInstalledDescriptions =    new List<string>
                                                                            {
                                                                                Strings.UnitInstalled,
                                                                                Strings.UnitIsNotInstalled
                                                                            };

        public UnitInstalledPresenter(UnitInstalled unitInstalled)
        {
            // Create list item selected
            Description = GetDescription(unitInstalled);
            Value = unitInstalled;
        }

        /// <param name="unitInstalled">Get UnitInstalled enum parameter</param>
        /// <returns>return description string</returns>
        public static string GetDescription(UnitInstalled unitInstalled)
        {
            // A value greater than Count, such as 3 with two entries, yields an empty string.
            if (UnitInstalledDescriptions.Count < (int)unitInstalled)
            {
                return "";
            }
            return UnitInstalledDescriptions[(int)unitInstalled];
        }

        /// <summary>
        /// Recomputes the text from Value rather than returning Description.
        /// </summary>
        public override string ToString()
        {
            return GetDescription(Value);
        }
    }
}
