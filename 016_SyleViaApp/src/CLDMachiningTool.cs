/*
 * Describes the tool used by one technological operation by reading that operation's CLD file on
 * demand. The load command and tool number come from the first tool-load command near the start of
 * the file. The caption comes from the first comment there whose data begins with "@", and the
 * identifier comes from the operation's postprocessor function command. Commands that are found
 * are cached in fields, so later reads skip the scan. Neighbouring tools are not stored; they are
 * reached through the operation's previous and next operations.
 */
using SyleVia.SDK;
using GeneralUtils.STDefLib;

namespace SyleVia.App;

public class CLDMachiningTool : ICLDMachiningTool
{
    /// <summary>
    /// Owning operation; every lookup goes through its CLD file or its neighbouring operations.
    /// </summary>
    private CLDTechOperation fOp;
    private ICLDLoadToolCommand? fToolCmd;
    private ICLDCommentCommand? fToolCommentCmd;
    public CLDMachiningTool(CLDTechOperation operation)
    {
        fOp = operation;
    }
    /// <summary>
    /// Empty string when the operation has no PPFun command; otherwise the value stored under the
    /// tool ID key of that command's string indexer.
    /// </summary>
    public string ID
    {
        get
        {
            string id = "";
            ICLDPPFunCommand? ppFunCmd = fOp.GetPPFunCmd();
            if (ppFunCmd != null)
            {
                id = ppFunCmd.Str["PPFun(TechInfo).Tool.ID"];
            }

            return id;
        }
    }

    /// <summary>
    /// Only the head of the file is scanned: the limit test runs after each command is checked, so
    /// indices 0 to 101 are examined. A miss is not cached, so every call on a file without a match
    /// scans again.
    /// </summary>
    public ICLDCommentCommand? GetToolCommentCmd()
    {
        if (fToolCommentCmd == null)
        {
            var file = fOp.CLDFile;
            for (int i = 0; i < file.CmdCount; i++)
            {
                var cmd = file.Cmd[i];
                if (cmd.CmdType == CLDCmdType.Comment)
                {
                    if (cmd is ICLDCommentCommand commentCmd)
                    {

                        if (commentCmd.CLDataS.StartsWith("@"))
                        {
                            fToolCommentCmd = commentCmd;
                            break;
                        }
                    }
                }
                if (i > 100)
                {
                    break;
                }
            }

        }
        return fToolCommentCmd;
    }
    public string Caption
    {
        get
        {
            string res = "";
            var commentCmd = GetToolCommentCmd();
            if (commentCmd != null)
            {
                res = commentCmd.Text;
                if (res.StartsWith("@"))
                {
                    res = res.Substring(1);
                }

            }

            return res;
        }
    }

    /// <summary>
    /// Prefers the number in the tool-load command and parses ID only when no such command is
    /// found.
    /// </summary>
    public int Number
    {
        get
        {
            int number = 0;
            ICLDLoadToolCommand? cmd = Command;
            if (cmd != null)
            {
                number = cmd.Number;
            }
            else
            {
                STDef.TryStrToInt(ID, out number);
            }

            return number;
        }
    }

    /// <summary>
    /// Returns the first LoadTl command. Commands of other types stop the scan once index 201 has
    /// been checked, so a load command further in is not found. As with the comment lookup, a miss
    /// is not remembered.
    /// </summary>
    public ICLDLoadToolCommand? Command
    {
        get
        {
            if (fToolCmd == null)
            {
                var file = fOp.CLDFile;
                for (int i = 0; i < file.CmdCount; i++)
                {
                    var cmd = file.Cmd[i];
                    if (cmd.CmdType == CLDCmdType.LoadTl)
                    {
                        fToolCmd = cmd as ICLDLoadToolCommand;
                        break;
                    }
                    else
                    {
                        if (i > 200)
                        {
                            break;
                        }
                    }
                }
            }

            return fToolCmd;
        }
    }

    /// <summary>
    /// Null when the operation has no previous operation; NextTool works the same way with the next
    /// operation.
    /// </summary>
    public ICLDMachiningTool? PrevTool
    {
        get
        {
            ICLDMachiningTool? prevTool = null;
            var prevOp = fOp.PrevOp;
            if (prevOp != null)
            {
                prevTool = prevOp.Tool;
            }

            return prevTool;
        }
    }

    public ICLDMachiningTool? NextTool
    {
        get
        {
            ICLDMachiningTool? nextTool = null;
            var nextOp = fOp.NextOp;
            if (nextOp != null)
            {
                nextTool = nextOp.Tool;
            }

            return nextTool;
        }
    }
}
