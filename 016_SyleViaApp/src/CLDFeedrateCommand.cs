namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// The feed of the following moves: the value in CLD[1], its units code in CLD[2] (315 per
/// minute, 316 per revolution, anything else a condition code), the kind flags in CLD[3] and the
/// feed code in CLD[4].
/// </summary>
public class CLDFeedrateCommand : CLDCommand, ICLDFeedrateCommand, ICLDMoveVelocityCommand
{
    public CLDFeedrateCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDMoveVelocityCommand Members
    public virtual bool IsRapid => FeedKind.HasFlag(CLDFeedKind.Rapid);
    public CLDFeedKind FeedKind => (CLDFeedKind)(int)CLD[3];
    public int FeedCode => (int)CLD[4];
    public CLDFeedUnits FeedUnits =>
        (int)CLD[2] switch
        {
            CLDConst.WMmpm => CLDFeedUnits.MPM,
            CLDConst.WMmpr => CLDFeedUnits.MPR,
            _ => CLDFeedUnits.ConditionCode,
        };
    public double FeedValue => CLD[1];
    #endregion
}

/// <summary>
/// A switch to rapid feed for the following moves; it carries the same data as a feedrate.
/// </summary>
public class CLDRapidCommand : CLDFeedrateCommand, ICLDRapidCommand
{
    public CLDRapidCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    public override bool IsRapid => true;
}
