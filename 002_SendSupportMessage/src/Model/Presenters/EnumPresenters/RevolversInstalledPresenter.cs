/*
 * Pairs a RevolversInstalled value with a plain numeric label, found by using the enum's integer
 * value as a list index. ToString returns the same label so list controls can show it.
 */
using System.Collections.Generic;

namespace SendSupportMessage.Model.Presenters.EnumPresenters
{
    using static View.ChildPages.LatheMachine;
    public class RevolversInstalledPresenter
    {
        public string Description { get; private set; }
        public RevolversInstalled Value { get; private set; }

        /// <summary>
        /// The labels are shifted by one from the indices: value 0 shows "1" and value 1 shows "2".
        /// </summary>
        private static readonly List<string> RevolversInstalledDescriptions =   new List<string>
                                                                                {
                                                                                    "1",
                                                                                    "2"
                                                                                };

        public RevolversInstalledPresenter(RevolversInstalled revolversInstalled)
        {
            // Create list item selected
            Description = GetDescription(revolversInstalled);
            Value = revolversInstalled;
        }

        /// <param name="revolversInstalled">Get RevolversInstalled enum parameter</param>
        /// <returns>return description string</returns>
        public static string GetDescription(RevolversInstalled revolversInstalled)
        {
            // A value greater than Count, such as 3 with two entries, yields an empty string.
            if (RevolversInstalledDescriptions.Count < (int)revolversInstalled)
            {
                return "";
            }
            return RevolversInstalledDescriptions[(int)revolversInstalled];
        }

        /// <summary>
        /// The label is recomputed from Value rather than taken from Description.
        /// </summary>
        public override string ToString()
        {
            return GetDescription(Value);
        }
    }
}
