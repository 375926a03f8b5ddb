/*
 * Reads a structure command: CLD slot 1 marks open or close, while the node type and comment come
 * from named string values.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDStructureCommand : CLDCommand, ICLDStructureCommand
{
    public CLDStructureCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDStructureCommand Members

    public bool IsOpen => (int)CLD[1] == 71;

    public bool IsClose => (int)CLD[1] == 72;

    public string NodeType => Str["NodeType"];

    public string Comment => Str["Comment"];
    #endregion
}
