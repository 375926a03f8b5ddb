using SyleVia.SDK;

namespace SyleVia.App
{
    static internal class CLDCommandFactory
    {
        /// <summary>
        /// A null file or negative index leaves the node type at 0, which then takes the
        /// unknown-command path.
        /// </summary>
        static internal CLDCommand CreateCommand(CLDFile ACLDFile, int ANodeIndex)
        {
            uint nt = 0;
            if ((ACLDFile is not null) && (ANodeIndex >= 0))
                nt = ACLDFile.InpCLDFile.NodeRec[ANodeIndex].NodeType;
            return CreateCmd(nt, ACLDFile, ANodeIndex);
        }

        static internal CLDCommand CreateCmd(uint NodeType, CLDFile ACLDFile, int ANodeIndex)
        {
            // Casting a uint to an enum never throws, so the catch never fires; a type code with
            // no case below falls to the default.
            CLDCmdType cmdType = 0;
            try
            {
                cmdType = (CLDCmdType)NodeType;
            }
            catch { }

            // Each known type code maps to exactly one wrapper class; adding a command type needs
            // a case here, or it becomes a plain CLDCommand.
            switch (cmdType)
            {
                case CLDCmdType.icClampBrakeAxes:
                    return new CLDAxesBrakeCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icCircle:
                    return new CLDCircleCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icClamp:
                    return new CLDClampCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icComment:
                    return new CLDCommentCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icCoolant:
                    return new CLDCoolantCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icCutCom:
                    return new CLDCutComCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icCycle:
                    return new CLDCycleCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icDelay:
                    return new CLDDelayCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icEDMMove:
                    return new CLDEDMMoveCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icExtCycle:
                    return new CLDExtCycleCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icFeedrate:
                    return new CLDFeedrateCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icFini:
                    return new CLDFiniCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icFrom:
                    return new CLDFromCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icGoHome:
                    return new CLDGoHomeCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icGoto:
                    return new CLDGotoCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icInsert:
                    return new CLDInsertCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icInterpolation:
                    return new CLDInterpolationCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icLoadTool:
                    return new CLDLoadToolCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icMultiArc:
                    return new CLDMultiArcCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icMultiGoto:
                    return new CLDMultiGotoCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icOpStop:
                    return new CLDOpStopCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icOrigin:
                    return new CLDOriginCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icPPFun:
                    return new CLDPPFunCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icPrint:
                    return new CLDPrintCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icPartNo:
                    return new CLDPartNoCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icPhysicGoto:
                    return new CLDPhysicGotoCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icPlane:
                    return new CLDPlaneCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icPower:
                    return new CLDPowerCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icRapid:
                    return new CLDRapidCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icSelWorkpiece:
                    return new CLDSelWorkpieceCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icSinglePassThread:
                    return new CLDSinglePassThreadCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icSpindle:
                    return new CLDSpindleCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icStop:
                    return new CLDStopCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icStructure:
                    return new CLDStructureCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icTLContact:
                    return new CLDTLContactCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icTakeover:
                    return new CLDTakeoverCommand(ACLDFile, NodeType, ANodeIndex);
                // The wait type builds CLDSyncWaitCommand and the sync type builds
                // CLDSyncAxesCommand; the names do not match one to one.
                case CLDCmdType.icWait:
                    return new CLDSyncWaitCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icSync:
                    return new CLDSyncAxesCommand(ACLDFile, NodeType, ANodeIndex);
                case CLDCmdType.icEffector:
                    return new CLDEffectorCommand(ACLDFile, NodeType, ANodeIndex);
            }

            // Unknown types are logged and still wrapped as a base CLDCommand, so reading
            // continues instead of stopping.
            Log.Error($"There is unknown command in the CLData with the type code {NodeType.ToString()}");
            return new CLDCommand(ACLDFile, NodeType, ANodeIndex);
        }
    }
}
