/*
 * Reads an origin command, a multi-motion command whose axes are TCLDOriginAxis objects and whose
 * end position, rotation, flags and time come from named values. The coordinate-system fields come
 * from CLD slots: slot 4 selects workpiece or local type, slot 5 holds the system number, and
 * slots 1-3 and 6-23 hold locations, quaternions and the rotation convention.
 */
namespace SyleVia.App;

using SyleVia.SDK;
using Geometry.VecMatrLib;
using System.Collections;

public class CLDOriginCommand : CLDMultiMotionCommand, ICLDOriginCommand
{
    public CLDOriginCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
    protected override TCLDMultiMotionAxis CreateAxis(CLDMultiMotionCommand Cmd, int Index)
    {
        return new TCLDOriginAxis(Cmd, Index);
    }
    protected override SDK.TInp3DPoint GetEP()
    {
        return new TInp3DPoint(Flt["Pos5D.X"], Flt["Pos5D.Y"], Flt["Pos5D.Z"]);
    }
    public override TInpRotation EN => new(Flt["Pos5D.NX"], Flt["Pos5D.NY"], Flt["Pos5D.NZ"], Flt["Pos5D.NW"]);
    public override BitArray MSFlags => new(new int[] { Int["MachineStateFlags"] });
    public override double Time => Flt["Time"];

    #region ICLDOriginCommand Members
    public CLDOriginType OriginType => (int)CLD[4] == 0 ? CLDOriginType.WorkpieceCS : CLDOriginType.LocalCS;
    /// <summary>
    /// With slot 4 = 0 and slot 5 = 3, IsWorkpieceCS and IsOn are true; with slot 4 = 0 and slot 5
    /// = 0, IsLocalCS and IsOff are true instead.
    /// </summary>
    public bool IsWorkpieceCS => (OriginType == CLDOriginType.WorkpieceCS) && ((int)CLD[5] != 0);
    public bool IsLocalCS => (OriginType == CLDOriginType.LocalCS) || ((int)CLD[5] == 0);
    public bool IsOn => (OriginType == CLDOriginType.LocalCS) || ((int)CLD[5] != 0);
    public bool IsOff => (OriginType != CLDOriginType.LocalCS) && ((int)CLD[5] == 0);
    public double CSNumber => (double)CLD[5];
    /// <summary>
    /// The seventh location component is fixed at 0 for both MCS and WCS.
    /// </summary>
    public TInpLocation MCS => new(CLD[1], CLD[2], CLD[3], CLD[6], CLD[7], CLD[8], 0);
    public TInpLocation WCS => new(CLD[9], CLD[10], CLD[11], CLD[12], CLD[13], CLD[14], 0);
    public TInpQuaternion QMCS => new(CLD[19], CLD[20], CLD[21], CLD[22]);
    public TInpQuaternion QWCS => new(CLD[15], CLD[16], CLD[17], CLD[18]);
    /// <summary>
    /// Convert.ToByte throws OverflowException when slot 23 lies outside 0-255.
    /// </summary>
    public TInpComplexRotationConvention Convention => new(Convert.ToByte((int)CLD[23]));
    public bool IsSpatial => Bol["IsSpatial"];
    public CLDOriginPositionMode PositioningMode => (CLDOriginPositionMode)Int["PositioningMode"];
    #endregion
}
