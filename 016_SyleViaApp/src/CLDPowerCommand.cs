namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// Sets a power source, by its number in CLD[1], to the value in CLD[2].
/// </summary>
public class CLDPowerCommand : CLDCommand, ICLDPowerCommand
{
    public CLDPowerCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDPowerCommand Members
    public int ID => (int)CLD[1];
    public double Value => CLD[2];
    #endregion
}
