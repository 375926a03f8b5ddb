/*
 * Wraps a workpiece selection command; the selected ConnectorID is the command's whole string data
 * CLDataS.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDSelWorkpieceCommand : CLDCommand, ICLDSelWorkpieceCommand
{
    public CLDSelWorkpieceCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDSelWorkpieceCommand Members
    public string ConnectorID => CLDataS;
    #endregion
}
