namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// The end of the CLData; it carries no data of its own.
/// </summary>
public class CLDFiniCommand : CLDCommand, ICLDFiniCommand
{
    public CLDFiniCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
}
