/*
 * Pairs a Machine.MachineType value with display text for selection lists. The text comes from a
 * static list indexed by the enum's integer value, so the list order must follow the enum's
 * declared order. ToString returns the same text so that bound controls show it.
 */
using System.Collections.Generic;
using SendSupportMessageLocalization.Properties;

namespace SendSupportMessage.Model.Presenters.EnumPresenters
{
    using static Machine;
    public class MachineTypePresenter
    {
        public string Description { get; private set; }
        public MachineType Value { get; private set; }

        /// <summary>
        /// Index i holds the text for MachineType value i. The list is built once per process, so
        /// it keeps the strings that Strings returned at that moment.
        /// </summary>
        private static readonly List<string> MachineTypeDescriptions =  new List<string>
                                                                        {
                                                                            Strings.MachineTypeMilling,
                                                                            Strings.MachineTypeTurnMilling,
                                                                            Strings.MachineTypeLathe,
                                                                            Strings.MachineTypeRobot,
                                                                            Strings.MachineTypeOther
                                                                        };

        public MachineTypePresenter(MachineType machineType)
        {
            // Create list item selected
            Description = GetDescription(machineType);
            Value = machineType;
        }

        /// <param name="machineType">Get MachineType enum parameter</param>
        /// <returns>return description string</returns>
        public static string GetDescription(MachineType machineType)
        {
            // A value greater than Count, such as 6 with five entries, yields an empty string.
            if (MachineTypeDescriptions.Count < (int)machineType)
            {
                return "";
            }
            return MachineTypeDescriptions[(int)machineType];
        }

        /// <summary>
        /// Looks the text up again from Value instead of returning the Description captured at
        /// construction.
        /// </summary>
        public override string ToString()
        {
            return GetDescription(Value);
        }
    }
}
