namespace SyleVia.SDK
{
    // The commands that TPostprocessor handles and that carry nothing beyond their base
    // interfaces: feedrate and rapid are move-velocity commands, the gotos are motions, and the
    // multi-axis gotos are multi-motions.

    public interface ICLDFeedrateCommand : ICLDMoveVelocityCommand, ICLDCommand, INamedProperty
    {
    }

    public interface ICLDRapidCommand : ICLDMoveVelocityCommand, ICLDCommand, INamedProperty
    {
    }

    public interface ICLDFiniCommand : ICLDCommand, INamedProperty
    {
    }

    public interface ICLDOpStopCommand : ICLDCommand, INamedProperty
    {
    }

    public interface ICLDStopCommand : ICLDCommand, INamedProperty
    {
    }

    public interface ICLDFromCommand : ICLDMotionCommand, ICLDCommand, INamedProperty
    {
    }

    public interface ICLDGoHomeCommand : ICLDMotionCommand, ICLDCommand, INamedProperty
    {
    }

    public interface ICLDGotoCommand : ICLDMotionCommand, ICLDCommand, INamedProperty
    {
    }

    public interface ICLDMultiGotoCommand : ICLDMultiMotionCommand, ICLDCommand, INamedProperty
    {
    }

    public interface ICLDPhysicGotoCommand : ICLDMultiMotionCommand, ICLDCommand, INamedProperty
    {
    }
}
