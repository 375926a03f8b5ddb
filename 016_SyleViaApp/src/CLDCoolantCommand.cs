/*
 * Reads a coolant command from slots of the inherited CLD array: slot 1 holds the on/off code and
 * slot 2 the first enabled tube.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDCoolantCommand : CLDCommand, ICLDCoolantCommand, ICLDCoolantTubeIndexer
{
    public CLDCoolantCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDCoolantCommand Members

    public bool IsOn => (int)CLD[1] == 71;

    public bool IsOff => (int)CLD[1] == 72;

    public int TubeCount => 32;

    public int FirstEnabledTube => (int)CLD[2];

    /// <summary>
    /// Tube Index reads slot Index + 3, so tube 0 is CLD[3]; any nonzero value counts as on.
    /// </summary>
    bool ICLDCoolantTubeIndexer.this[int Index] => ((int)CLD[Index + 3] != 0);

    public ICLDCoolantTubeIndexer TubeIsOn => this;

    #endregion
}
