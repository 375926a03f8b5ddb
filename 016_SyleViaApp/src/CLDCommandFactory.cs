/*
 * Turns a CLData node into the matching command object. CreateCommand reads the node's type code
 * from the input file's node record, and CreateCmd switches on that code to build the concrete
 * subclass. The raw code and node index are passed on to every constructor. Any code without a
 * case is logged and still produces a plain CLDCommand, so callers always get an object back.
 */
using SyleVia.SDK;

namespace SyleVia.App
{
    static internal class CLDCommandFactory
    {
        /// <summary>
        /// Entry point when only the node index is known; the type code is looked up here and then
        /// handed to CreateCmd.
        /// </summary>
        static internal CLDCommand CreateCommand(CLDFile ACLDFile, int ANodeIndex)
        {
            // With a null file or a negative index no record is read, and type code 0 goes through
            // the same switch as any other code.
            uint nt = 0;
            if ((ACLDFile is not null) && (ANodeIndex >= 0))
                nt = ACLDFile.InpCLDFile.get_NodeRec(ANodeIndex).NodeType;
            return CreateCmd(nt, ACLDFile, ANodeIndex);
        }

        /// <summary>
        /// Can be called directly when the caller already has the type code, which skips the node
        /// record lookup.
        /// </summary>
        static internal CLDCommand CreateCmd(uint NodeType, CLDFile ACLDFile, int ANodeIndex)
        {
            CLDCmdType cmdType = 0;
            try
            {
                // If this cast throws, the exception is swallowed and cmdType stays 0, so the
                // switch still runs.
                cmdType = (CLDCmdType)NodeType;
            }
            catch { }

            // The cases pass the original uint NodeType, not the cast value, so every constructor
            // receives the raw code from the file.
            switch (cmdType)
            {
                case CLDCmdType.AxesBrake:
                    return new CLDAxesBrakeCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Circle:
                    return new CLDCircleCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Clamp:
                    return new CLDClampCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Comment:
                    return new CLDCommentCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Coolnt:
                    return new CLDCoolantCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.CutCom:
                    return new CLDCutComCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Cycle:
                    return new CLDCycleCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Delay:
                    return new CLDDelayCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.EDMMove:
                    return new CLDEDMMoveCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.ExtCycle:
                    return new CLDExtCycleCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Fedrat:
                    return new CLDFeedrateCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Fini:
                    return new CLDFiniCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.From:
                    return new CLDFromCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.GoHome:
                    return new CLDGoHomeCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Goto:
                    return new CLDGotoCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Insert:
                    return new CLDInsertCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Interpolation:
                    return new CLDInterpolationCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.LoadTl:
                    return new CLDLoadToolCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.MultiArc:
                    return new CLDMultiArcCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.MultiGoto:
                    return new CLDMultiGotoCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.OpStop:
                    return new CLDOpStopCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Origin:
                    return new CLDOriginCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.PPFun:
                    return new CLDPPFunCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.PPrint:
                    return new CLDPrintCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.PartNo:
                    return new CLDPartNoCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.PhysicGoto:
                    return new CLDPhysicGotoCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Plane:
                    return new CLDPlaneCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Power:
                    return new CLDPowerCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Rapid:
                    return new CLDRapidCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.SelWorkpiece:
                    return new CLDSelWorkpieceCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.SingleThread:
                    return new CLDSinglePassThreadCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Spindl:
                    return new CLDSpindleCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Stop:
                    return new CLDStopCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Structure:
                    return new CLDStructureCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.TLContact:
                    return new CLDTLContactCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Takeover:
                    return new CLDTakeoverCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.WaitSyncPoint:
                    return new CLDSyncWaitCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.SyncAxes:
                    return new CLDSyncAxesCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.Effector:
                    return new CLDEffectorCommand(ACLDFile, NodeType, ANodeIndex);
            }

            // Unknown codes are logged with their number and then fall back to the base
            // CLDCommand, so a file with new command types can still be walked.
            Log.Error($"There is unknown command in the CLData with the type code {NodeType.ToString()}");
            return new CLDCommand(ACLDFile, NodeType, ANodeIndex);
        }
    }
}
