namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// The start point of the toolpath, CLD[1..3].
/// </summary>
public class CLDFromCommand : CLDMotionCommand, ICLDFromCommand
{
    public CLDFromCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    protected override TInp3DPoint GetEP() => new TInp3DPoint(CLD[1], CLD[2], CLD[3]);
}
