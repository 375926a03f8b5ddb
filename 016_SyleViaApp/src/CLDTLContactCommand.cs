/*
 * Reads a TLContact command: it is on only when CLD slot 1 is exactly 1, and slots 2-4 give the
 * contact normal.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDTLContactCommand : CLDCommand, ICLDTLContactCommand
{
    public CLDTLContactCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDTLContactCommand Members
    public bool IsOn => (int)CLD[1] == 1;

    public bool IsOff => !((int)CLD[1] == 1);

    public TInp3DPoint ContactNormal => new TInp3DPoint(CLD[2], CLD[3], CLD[4]);
    #endregion
}
