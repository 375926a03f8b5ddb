/*
 * Pairs a RobotAdditionalAxis value with localized display text, found by using the enum's integer
 * value as an index into a static list. The list order must therefore match the enum's declared
 * order. ToString returns the same text for list display.
 */
using System.Collections.Generic;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessage.Model.Presenters.EnumPresenters
{
    using static View.ChildPages.RobotMachine;
    public class RobotAdditionalAxisPresenter
    {
        public string Description { get; private set; }
        public RobotAdditionalAxis Value { get; private set; }

        /// <summary>
        /// Five localized texts in enum order: index 0 is the one-axis positioner text and index 4
        /// is the empty-choice text. The list is built once per process, so it keeps the strings
        /// Strings returned at that time.
        /// </summary>
        private static readonly List<string> RobotAdditionalAxisDescriptions =  new List<string>
                                                                                {
                                                                                    Strings.RobotAdditionalAxisPositioner1Axis,
                                                                                    Strings.RobotAdditionalAxisPositioner2Axes,
                                                                                    Strings.RobotAdditionalAxisStaticTable,
                                                                                    Strings.RobotAdditionalAxisCommentAboutRTK,
                                                                                    Strings.RobotAdditionalAxisEmpty
                                                                                };

        public RobotAdditionalAxisPresenter(RobotAdditionalAxis robotAdditionalAxis)
        {
            // Create list item selected
            Description = GetDescription(robotAdditionalAxis);
            Value = robotAdditionalAxis;
        }

        /// <param name="robotAdditionalAxis">Get RobotAdditionalAxis enum parameter</param>
        /// <returns>return description string</returns>
        public static string GetDescription(RobotAdditionalAxis robotAdditionalAxis)
        {
            // A value greater than Count, such as 6 with five entries, yields an empty string.
            if (RobotAdditionalAxisDescriptions.Count < (int)robotAdditionalAxis)
            {
                return "";
            }
            return RobotAdditionalAxisDescriptions[(int)robotAdditionalAxis];
        }

        /// <summary>
        /// Recomputes the text from Value, so it matches Description only while the list is
        /// unchanged.
        /// </summary>
        public override string ToString()
        {
            return GetDescription(Value);
        }
    }
}
