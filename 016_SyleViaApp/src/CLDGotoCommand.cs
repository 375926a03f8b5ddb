namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// A linear move whose end point is CLD[1..3].
/// </summary>
public class CLDGotoCommand : CLDMotionCommand, ICLDGotoCommand
{
    public CLDGotoCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    protected override TInp3DPoint GetEP() => new TInp3DPoint(CLD[1], CLD[2], CLD[3]);
}

/// <summary>
/// One linear step of a circle that the reader breaks into moves (see
/// TPostprocessorInfo.SupportCircles): the node is the circle, while the step's end point is in the
/// CLD array that the reader filled for this step, which the command reads instead of the node's.
/// </summary>
public class CLDGotoFromCircleCommand : CLDGotoCommand
{
    public CLDGotoFromCircleCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex, TCLDArray ACLD)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
        fCLD = ACLD;
    }
}
