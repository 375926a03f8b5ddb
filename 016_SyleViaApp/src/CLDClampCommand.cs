namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// Clamps (71) or unclamps (72) by CLD[1] the clamp numbered in CLD[2], in the direction CLD[3].
/// </summary>
public class CLDClampCommand : CLDCommand, ICLDClampCommand
{
    public CLDClampCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDClampCommand Members
    public bool IsOn => (int)CLD[1] == 71;
    public bool IsOff => (int)CLD[1] == 72;
    public int ClampID => (int)CLD[2];
    public int Direction => (int)CLD[3];
    #endregion
}
