/*
 * Wraps a PPFun command whose sub-code in CLD slot 1 selects the named record that its tech info
 * reads. The object implements every tech-info interface itself, so TechInfo and its SetupStage,
 * Tool, Workpiece and Part views all return this. Each of their properties builds a key such as
 * PPFun(TechInfo).Tool.ID.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDPPFunCommand : CLDCommand, ICLDPPFunCommand, IPPFunTechInfo, IPPFunTechInfoTool, IPPFunTechInfoWorkpiece, IPPFunTechInfoSetupStage, IPPFunTechInfoPart
{
    public CLDPPFunCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
    public int SubCode => (int)CLD[1];
    /// <summary>
    /// Tech info exists only for sub-codes 58 and 59; any other code gives null.
    /// </summary>
    public IPPFunTechInfo TechInfo =>
        SubCode switch
        {
            58 => this,
            59 => this,
            _ => null,
        };
    /// <summary>
    /// Sub-code 58 selects keys under PPFun(TechInfo), and 59 selects keys under
    /// PPFun(EndTechInfo).
    /// </summary>
    private string TechInfoRecID =>
        SubCode switch
        {
            58 => "TechInfo",
            59 => "EndTechInfo",
            _ => "",
        };
    bool IPPFunTechInfo.Enabled => Bol[$"PPFun({TechInfoRecID}).Enabled"];
    IPPFunTechInfoSetupStage IPPFunTechInfo.SetupStage => this;
    IPPFunTechInfoTool IPPFunTechInfo.Tool => this;
    IPPFunTechInfoWorkpiece IPPFunTechInfo.Workpiece => this;
    IPPFunTechInfoPart IPPFunTechInfo.Part => this;
    string IPPFunTechInfoWorkpiece.ConnectorID => Str[$"PPFun({TechInfoRecID}).Workpiece.HolderID"];
    int IPPFunTechInfoTool.Number => Int[$"PPFun({TechInfoRecID}).Tool.ID"];
    int IPPFunTechInfoTool.ConnectorIndex => Int[$"PPFun({TechInfoRecID}).Tool.HolderID"];
    string IPPFunTechInfoTool.RevolverID => Str[$"PPFun({TechInfoRecID}).Tool.RevolverID"];
    int IPPFunTechInfoSetupStage.Index => Int[$"PPFun({TechInfoRecID}).SetupStage.Index"];
    string IPPFunTechInfoSetupStage.Name => Str[$"PPFun({TechInfoRecID}).SetupStage.Name"];
    int IPPFunTechInfoPart.Index => Int[$"PPFun({TechInfoRecID}).Part.Index"];
    int IPPFunTechInfoPart.Number => Int[$"PPFun({TechInfoRecID}).Part.Number"];
    string IPPFunTechInfoPart.Name => Str[$"PPFun({TechInfoRecID}).Part.Name"];
}
