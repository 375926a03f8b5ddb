/*
 * Pairs a MillingAxes value with a fixed, unlocalized axis label. The label is found by using the
 * enum's integer value as an index into a static list, so the list order must match the enum.
 * ToString returns the same label for list display.
 */
using System.Collections.Generic;

namespace SendSupportMessage.Model.Presenters.EnumPresenters
{
    using static View.ChildPages.MillingMachine;
    public class MillingAxesPresenter
    {
        public string Description { get; private set; }
        public MillingAxes Value { get; private set; }

        /// <summary>
        /// Seven labels in enum order. For example, value 3 shows "4(3+1)" and value 5 shows
        /// "5(3+2)", the forms that give a total count together with a split.
        /// </summary>
        private static readonly List<string> MillingAxesDescriptions =  new List<string>
                                                                        {
                                                                            "2.5",
                                                                            "3",
                                                                            "4",
                                                                            "4(3+1)",
                                                                            "5",
                                                                            "5(3+2)",
                                                                            "6"
                                                                        };

        public MillingAxesPresenter(MillingAxes millingAxes)
        {
            // Create list item selected
            Description = GetDescription(millingAxes);
            Value = millingAxes;
        }

        /// <param name="millingAxes">Get MillingAxes enum parameter</param>
        /// <returns>return description string</returns>
        public static string GetDescription(MillingAxes millingAxes)
        {
            // A value greater than Count, such as 8 with seven entries, yields an empty string.
            if (MillingAxesDescriptions.Count < (int)millingAxes)
            {
                return "";
            }
            return MillingAxesDescriptions[(int)millingAxes];
        }

        /// <summary>
        /// Derives the text from Value each time rather than reading the stored Description.
        /// </summary>
        public override string ToString()
        {
            return GetDescription(Value);
        }
    }
}
