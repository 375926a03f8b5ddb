namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// A multi-axis move: one of the optimized NC points of a multi-axis toolpath.
/// </summary>
public class CLDMultiGotoCommand : CLDMultiMotionCommand, ICLDMultiGotoCommand
{
    public CLDMultiGotoCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
}

/// <summary>
/// A move given in the machine's own axes.
/// </summary>
public class CLDPhysicGotoCommand : CLDMultiMotionCommand, ICLDPhysicGotoCommand
{
    public CLDPhysicGotoCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
}
