/*
 * Pairs an RTKTask value with its localized description, so the value can be shown as text while
 * the enum is kept.
 */
using static SendSupportMessage.View.ChildPages.RobotMachine;
using SendSupportMessageLocalization.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SendSupportMessage.Model.Presenters
{
    public class RTKTaskPresenter
    {
        /// <summary>
        /// The order must match RTKTask, because a task's integer value is used as the index. The
        /// strings are read once, when the type initializes.
        /// </summary>
        private static readonly List<string> RTKTaskDescriptions = new List<string> 
        { 
            Strings.RTKTaskMilling, Strings.RTKTaskCutting, Strings.RTKTaskPolishing, Strings.RTKTaskWelding, Strings.RTKTaskCladding, 
            Strings.RTKTaskHeatTreatment, Strings.RTKTaskJetCutting, Strings.RTKTaskPainting, Strings.RTKTaskKnifeCutting, Strings.RTKTaskSawCutting
        };

        public string Description { get; private set; }

        public RTKTask Value { get; private set; }


        public RTKTaskPresenter(RTKTask rtkTask)
        {
            Description = GetDescription(rtkTask);
            Value = rtkTask;
        }

        /// <summary>
        /// For example, value 0 gives the first entry, RTKTaskMilling. A value of 10 or more is
        /// past the ten entries and gives "".
        /// </summary>
        public static string GetDescription(RTKTask rtkTask)
        {
            if (RTKTaskDescriptions.Count <= (int)rtkTask)
                return "";
            else
                return RTKTaskDescriptions[(int)rtkTask];
        }

        public override string ToString()
        {
            return GetDescription(this.Value);
        }
    }
}
