/*
 * Decodes an interpolation command: CLD slot 1 gives on/off, slot 2 the mode code and slot 3 a
 * cylinder radius.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDInterpolationCommand : CLDCommand, ICLDInterpolationCommand
{
    public CLDInterpolationCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDInterpolationCommand Members
    public bool IsOn => (int)CLD[1] == 71;

    public bool IsOff => (int)CLD[1] == 72;

    /// <summary>
    /// Codes 9021..9023 map to manual, planar and cylindrical; any other code is Unknown.
    /// </summary>
    public CLDInterpMode InterpMode =>
        (int)CLD[2] switch
        {
            9021 => CLDInterpMode.Manual,
            9022 => CLDInterpMode.Planar,
            9023 => CLDInterpMode.Cylindrical,
            _ => CLDInterpMode.Unknown,
        };
    /// <summary>
    /// Returns the raw slot 2 code, so callers can still see codes that InterpMode reports as
    /// Unknown.
    /// </summary>
    public int InterpType => (int)CLD[2];
    public double CylRadius => (double)CLD[3];
    #endregion
}
