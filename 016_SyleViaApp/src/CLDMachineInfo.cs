/*
 * Wraps a CLDProject's machine description and lets callers reach its axes by position, by ID or
 * by enumeration. The constructor builds one CLDMachineAxisInfo per axis up front. Name, group and
 * count pass straight through to the underlying ICAMMachineInfo. Equipment is looked up on every
 * read by scanning the project's first CL data file for a parameter named Equipment.
 */
using System;
using SyleVia.SDK;
using GeneralUtils.STDefLib;
using STInpCLDataCommands;
using STInpCLDataInterface;
using System.Collections;

namespace SyleVia.App
{
    public class MachineAxesEnumerator : IEnumerator
    {
        private CLDMachineInfo fMachine;
        /// <summary>
        /// -1 puts the enumerator before the first axis; the first MoveNext moves it to 0.
        /// </summary>
        private int position = -1;

        public MachineAxesEnumerator(CLDMachineInfo machine)
        {
            fMachine = machine;
        }

        public bool MoveNext()
        {
            position++;
            // The bound is the live AxesCount. With 3 axes, MoveNext returns true at positions 0,
            // 1 and 2 and false at 3.
            return (position < fMachine.AxesCount);
        }

        public void Reset()
        {
            position = -1;
        }

        object IEnumerator.Current
        {
            get
            {
                // Reading Current before the first MoveNext or after the end throws
                // InvalidOperationException.
                if (position < 0 || position >= fMachine.AxesCount)
                    throw new InvalidOperationException();
                return fMachine.Axes[position];
            }
        }
    }

    public class CLDMachineInfo : ICLDMachineInfo, ICLDMachineAxesIndexer, IEnumerable
    {
        private CLDProject fProject;
        private ICAMMachineInfo fMachine;
        private CLDMachineAxisInfo[] fAxes;

        public CLDMachineInfo(CLDProject project)
        {
            fProject = project;
            fMachine = fProject.CAMProjectInfo.Machine;
            // The array is sized once here from AxesCount; later lookups by index and by ID use
            // this array.
            fAxes = new CLDMachineAxisInfo[fMachine.AxesCount];
            for (var i = 0; i < fMachine.AxesCount; i++)
            {
                fAxes[i] = new CLDMachineAxisInfo(this, i);
            }
        }

        public ICAMMachineInfo MachineInfo => fMachine;

        public string MachineID => fMachine.MachineID;

        public string MachineName => fMachine.MachineName;

        public string Group => fMachine.Group;

        public int AxesCount => fMachine.AxesCount;

        public ICLDMachineAxesIndexer Axes => this;

        public int IndexOfAxis(string axisID)
        {
            // Returns the first axis whose ID matches under STDef.SameText, or -1 if none does.
            for (var i = 0; i < fAxes.Length; i++)
            {
                if (STDef.SameText(fAxes[i].AxisID, axisID))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// There is no range check, so an index outside the array throws IndexOutOfRangeException.
        /// </summary>
        ICLDMachineAxisInfo ICLDMachineAxesIndexer.this[int index] => fAxes[index];

        ICLDMachineAxisInfo ICLDMachineAxesIndexer.this[string axisID]
        {
            get
            {
                int Index = IndexOfAxis(axisID);
                if (Index >= 0)
                    return fAxes[Index];
                // An unknown ID gives null rather than an exception.
                return null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new MachineAxesEnumerator(this);
        }

        private INamedProperty GetEquipmentProperties()
        {
            INamedProperty Result = null;
            // Only file 0 is considered, and only when it is a machine file; otherwise the result
            // is null.
            if (fProject.InpCLDProject.FileCount > 0)
            {
                IInpCLDFile File = fProject.InpCLDProject.get_Files(0);
                if (File is not null && File.FileType == TST_InpCLDFileType.inpclFTMachine)
                {
                    TInpCLDParamPointer ParamPtr;
                    ParamPtr.CLDFile = File;
                    ParamPtr.NodeIndex = 0;
                    ParamPtr.VirtualNodeIndex = -1;
                    ParamPtr.Entity = null;
                    
                    // Walks the nodes from index 0 via NextIndex until it returns a negative
                    // index; the first parameter named Equipment wins.
                    while (ParamPtr.NodeIndex >= 0)
                    {
                        IInpCLDParameterEntity Param = File.get_NodeEntity(ParamPtr.NodeIndex) as IInpCLDParameterEntity;
                        if (Param is not null && STDef.SameText(Param.GetParameterName(ParamPtr), "Equipment"))
                        {
                            Result = CLDNodeProperty.Create(File, ParamPtr.NodeIndex, ParamPtr.VirtualNodeIndex, Param);
                            break;
                        }
                        ParamPtr.NodeIndex = File.NextIndex(ParamPtr.NodeIndex);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Nothing is cached, so each read repeats the node walk.
        /// </summary>
        public INamedProperty Equipment => GetEquipmentProperties();
    }
}
