namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// The program's name, held in the command's text data.
/// </summary>
public class CLDPartNoCommand : CLDCommand, ICLDPartNoCommand
{
    public CLDPartNoCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDPartNoCommand Members
    public string ProjectName => CLDataS;
    #endregion
}
