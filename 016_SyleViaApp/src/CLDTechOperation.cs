/*
 * Represents one technological operation file of a project and reads its settings from commands
 * inside that file. Most lookups scan the file's commands from the start for the first command of
 * a given kind and cache it in a field. Only a found command is cached, so a miss repeats the scan
 * on the next read. Operation settings come from the PPFun command chosen by GetPPFunCmd, read
 * through named paths, with defaults when no such command exists. Neighbouring operations are
 * found through the owning list.
 */
using SyleVia.SDK;
using STInpCLDataInterface;

namespace SyleVia.App
{
    public class CLDTechOperation : ICLDTechOperation
    {
        private CLDTechOperationList fOwner;
        private int fFileIndex;
        private ICLDCommentCommand fCommentCmd;
        private ICLDPPFunCommand fPPFunCmd;
        private CLDMachiningTool fTool;
        private ICLDSpindleCommand fSpindleCmd;
        private ICLDOriginCommand fWCSCmd;
        private ICLDOriginCommand fLCSCmd;
        private ICLDPlaneCommand fPlaneCmd;

        public CLDTechOperation(CLDTechOperationList owner, int fileIndex)
        {
            fOwner = owner;
            fFileIndex = fileIndex;
        }

        public int FileIndex => fFileIndex;

        public ICLDPPFunCommand GetPPFunCmd()
        {
            if (fPPFunCmd is null)
            {
                ICLDFile File = CLDFile;
                // The check after each command stops the scan after index 101, so at most the
                // first 102 commands are examined and a matching command further on is not found.
                for (var i = 0; i < File.CmdCount; i++)
                {
                    ICLDCommand Cmd = File.Cmd[i];
                    if (Cmd.CmdType == CLDCmdType.PPFun)
                    {
                        ICLDPPFunCommand PPFunCmd = Cmd as ICLDPPFunCommand;
                        // The chosen command is the first PPFun command whose CLD[1] equals 58.
                        if (PPFunCmd.CLD[1] == 58)
                        {
                            fPPFunCmd = PPFunCmd;
                            break;
                        }
                    }
                    
                    // protection against stuck???
                    if (i > 100) break;
                }
            }    
            return fPPFunCmd;
        }

        public ICLDPPFunCommand PPFunCommand => GetPPFunCmd();

        public ICLDCommentCommand GetCommentCommand()
        {
            if (fCommentCmd is null)
            {
                ICLDFile File = CLDFile;
                // This scan has the same 102-command limit as the PPFun scan, and the first
                // Comment command found wins.
                for (var i = 0; i < File.CmdCount; i++)
                {
                    ICLDCommand Cmd = File.Cmd[i];
                    if (Cmd.CmdType == CLDCmdType.Comment)
                    {
                        fCommentCmd = Cmd as ICLDCommentCommand;
                        break;
                    }
                    
                    // protection against stuck???
                    if (i > 100) break;
                }
            }
            return fCommentCmd;
        }

        public string Comment
        {
            get
            {
                // The result is an empty string when no comment command lies within the scanned
                // range.
                string Result = "";
                ICLDCommentCommand CommentCmd = GetCommentCommand();
                if (CommentCmd is not null)
                {
                    Result = CommentCmd.Text;
                }
                return Result;
            }
        }

        public string TypeName => Props.Name;

        public INamedProperty Props
        {
            get
            {
                INamedProperty Props = null;
                ICLDPPFunCommand PPFunCmd = GetPPFunCmd();
                if (PPFunCmd is not null)
                {
                    // The result is null when no PPFun command was found; otherwise it is the
                    // Operation(0) node under the TechInfo path.
                    Props = PPFunCmd.Ptr["PPFun(TechInfo).Operation(0)"];
                }
                return Props;
            }
        }

        public ICLDFile CLDFile => fOwner.Project.CLDFiles[fFileIndex];

        public bool Enabled
        {
            get
            {
                // Without a PPFun command the operation counts as enabled.
                bool Result = true;
                ICLDPPFunCommand PPFunCmd = GetPPFunCmd();
                if (PPFunCmd is not null)
                {
                    Result = PPFunCmd.Bol["PPFun(TechInfo).Enabled"];
                }
                return Result;
            }
        }

        public string WorkpieceConnectorID
        {
            get
            {
                string Result = "";
                ICLDPPFunCommand PPFunCmd = GetPPFunCmd();
                if (PPFunCmd is not null)
                {
                    Result = PPFunCmd.Str["PPFun(TechInfo).Workpiece.HolderID"];
                }
                return Result;
            }
        }

        public int ToolConnectorIndex
        {
            get
            {
                // The result is 0 when no PPFun command exists, the same value a holder ID of 0
                // gives.
                int Result = 0;
                ICLDPPFunCommand PPFunCmd = GetPPFunCmd();
                if (PPFunCmd is not null)
                {
                    Result = PPFunCmd.Int["PPFun(TechInfo).Tool.HolderID"];
                }
                return Result;
            }
        }

        public string ToolRevolverID
        {
            get
            {
                string Result = "";
                ICLDPPFunCommand PPFunCmd = GetPPFunCmd();
                if (PPFunCmd is not null)
                {
                    Result = PPFunCmd.Str["PPFun(TechInfo).Tool.RevolverID"];
                }
                return Result;
            }
        }

        public ICLDMachiningTool Tool
        {
            get
            {
                if (fTool is null)
                {
                    // The tool is created once and bound to this operation.
                    fTool = new CLDMachiningTool(this);
                }
                return fTool;
            }
        }

        public ICLDSpindleCommand SpindleCommand
        {
            get
            {
                if (fSpindleCmd is null)
                {
                    ICLDFile File = CLDFile;
                    // Takes the first spindle command that has IsOn set. This limit stops after
                    // index 501, so up to 502 commands are checked.
                    for (var i = 0; i < File.CmdCount; i++)
                    {
                        ICLDCommand Cmd = File.Cmd[i];
                        if (Cmd.CmdType == CLDCmdType.Spindl)
                        {
                            ICLDSpindleCommand SpindleCmd = Cmd as ICLDSpindleCommand;
                            if (SpindleCmd.IsOn)
                            {
                                fSpindleCmd = SpindleCmd;
                                break;
                            }
                        }
                        
                        // protection against stuck???
                        if (i > 500) break;
                    }
                }    
                return fSpindleCmd;
            }
        }

        public ICLDOriginCommand WorkpieceCSCommand
        {
            get
            {
                if (fWCSCmd is null)
                {
                    ICLDFile File = CLDFile;
                    // Takes the first origin command marked as the workpiece coordinate system,
                    // within the same 502-command limit.
                    for (var i = 0; i < File.CmdCount; i++)
                    {
                        ICLDCommand Cmd = File.Cmd[i];
                        if (Cmd.CmdType == CLDCmdType.Origin)
                        {
                            ICLDOriginCommand OriginCmd = Cmd as ICLDOriginCommand;
                            if (OriginCmd.IsWorkpieceCS)
                            {
                                fWCSCmd = OriginCmd;
                                break;
                            }
                        }
                        
                        // protection against stuck???
                        if (i > 500) break;
                    }
                }    
                return fWCSCmd;
            }
        }

        public ICLDOriginCommand LocalCSCommand
        {
            get
            {
                if (fLCSCmd is null)
                {
                    ICLDFile File = CLDFile;
                    // Unlike the other scans, this one has no command limit and can walk the whole
                    // file.
                    for (var i = 0; i < File.CmdCount; i++)
                    {
                        ICLDCommand Cmd = File.Cmd[i];
                        if (Cmd.CmdType == CLDCmdType.Origin)
                        {
                            ICLDOriginCommand OriginCmd = Cmd as ICLDOriginCommand;
                            if (OriginCmd.IsLocalCS)
                            {
                                fLCSCmd = OriginCmd;
                                break;
                            }
                        }
                    }
                }    
                return fLCSCmd;
            }
        }

        public ICLDPlaneCommand PlaneCommand
        {
            get
            {
                if (fPlaneCmd is null)
                {
                    ICLDFile File = CLDFile;
                    // Takes the first Plane command, within the 502-command limit.
                    for (var i = 0; i < File.CmdCount; i++)
                    {
                        ICLDCommand Cmd = File.Cmd[i];
                        if (Cmd.CmdType == CLDCmdType.Plane)
                        {
                            fPlaneCmd = Cmd as ICLDPlaneCommand;
                            break;
                        }
                        
                        // protection against stuck???
                        if (i > 500) break;
                    }
                }    
                return fPlaneCmd;
            }
        }

        public ICLDTechOperation NextOp
        {
            get
            {
                ICLDTechOperation Result = null;
                // The position comes from the owner's list, which is in file order. The last
                // operation has no next one, so null is returned.
                var OpIndex = fOwner.IndexOfOp(this);
                if (OpIndex + 1 < fOwner.Count)
                    Result = fOwner.GetOpByIndex(OpIndex + 1);
                return Result;
            }
        }

        public ICLDTechOperation PrevOp
        {
            get
            {
                ICLDTechOperation Result = null;
                var OpIndex = fOwner.IndexOfOp(this);
                // The first operation, at index 0, has no predecessor, so null is returned.
                if (OpIndex > 0)
                    Result = fOwner.GetOpByIndex(OpIndex - 1);
                return Result;
            }
        }
    }
}
