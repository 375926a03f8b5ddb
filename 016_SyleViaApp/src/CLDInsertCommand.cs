/*
 * Wraps an insert command whose Text is the command's string data CLDataS, returned as is.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDInsertCommand : CLDCommand, ICLDInsertCommand
{
    public CLDInsertCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDInsertCommand Members

    public string Text => CLDataS;

    #endregion
}
