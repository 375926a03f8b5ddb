namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// A return to the home point, CLD[1..3].
/// </summary>
public class CLDGoHomeCommand : CLDMotionCommand, ICLDGoHomeCommand
{
    public CLDGoHomeCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    protected override TInp3DPoint GetEP() => new TInp3DPoint(CLD[1], CLD[2], CLD[3]);
}
