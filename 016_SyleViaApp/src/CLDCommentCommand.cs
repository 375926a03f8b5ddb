namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// A comment whose text is the command's text data. CLD[1] is nonzero when the comment names the
/// operation; a tool's name is written with a leading "@", as CLDMachiningTool looks for it.
/// </summary>
public class CLDCommentCommand : CLDCommand, ICLDCommentCommand
{
    public CLDCommentCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDCommentCommand Members
    public string Text => CLDataS;
    public string UpperCaseText => Text.ToUpper();
    public bool IsOperationName => (int)CLD[1] != 0;
    public bool IsToolName => Text.StartsWith("@");
    #endregion
}
