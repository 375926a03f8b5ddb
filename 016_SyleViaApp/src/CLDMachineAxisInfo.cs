/*
 * Presents one machine axis as a view over its parent CLDMachineInfo. Each property reads the
 * current value from the underlying machine info by the stored index on every access, with nothing
 * cached.
 */
using SyleVia.SDK;
using STInpCLDataCommands;

namespace SyleVia.App
{
    public class CLDMachineAxisInfo : ICLDMachineAxisInfo
    {
        private CLDMachineInfo fMachine;
        private int fAxisIndex;

        public CLDMachineAxisInfo(CLDMachineInfo machine, int axisIndex)
        {
            fMachine = machine;
            fAxisIndex = axisIndex;
        }

        public int Index => fAxisIndex;

        public string AxisID => fMachine.MachineInfo.get_AxisID(fAxisIndex);

        public string Address => fMachine.MachineInfo.get_AxisAddress(fAxisIndex);

        public bool IsRotary => fMachine.MachineInfo.get_AxisIsRotary(fAxisIndex);

        public bool Enabled => fMachine.MachineInfo.get_AxisEnabled(fAxisIndex);
    }
}
