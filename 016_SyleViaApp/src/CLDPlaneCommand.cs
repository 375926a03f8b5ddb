namespace SyleVia.App;

using SyleVia.SDK;

/// <summary>
/// The working plane, given by its plane code in CLD[1]; the CLDPlaneType value is its G-code
/// (17, 18, 19), negative for an inverted plane.
/// </summary>
public class CLDPlaneCommand : CLDCommand, ICLDPlaneCommand
{
    public CLDPlaneCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDPlaneCommand Members
    public CLDPlaneType Plane => CLDConst.PlaneCodeToType((int)CLD[1]);
    public int PlaneGCode => Math.Abs((int)Plane);
    public int PlaneSign => Math.Sign((int)Plane);
    #endregion
}
