/*
 * Wraps a print command whose Text is the command's string data CLDataS, returned as is.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDPrintCommand : CLDCommand, ICLDPrintCommand
{
    public CLDPrintCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDPrintCommand Members

    public string Text => CLDataS;

    #endregion
}
