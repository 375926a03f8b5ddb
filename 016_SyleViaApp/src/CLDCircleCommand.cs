namespace SyleVia.App;

using SyleVia.SDK;
using GeneralUtils.STDefLib;
using Geometry.VecMatrLib;

/// <summary>
/// An arc about a true centre: end point CLD[1..3], centre CLD[4..6], radius CLD[7], direction
/// CLD[8] (1 clockwise, -1 counter-clockwise) and the current plane CLD[9] (a CLDPlaneType code).
/// The start point is the previous motion's end point; the angles are in degrees, measured in the
/// plane from its first axis, and a move along the plane's normal makes the arc a helix.
/// </summary>
public class CLDCircleCommand : CLDMotionCommand, ICLDCircleCommand
{
    public CLDCircleCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    protected override TInp3DPoint GetEP() => new TInp3DPoint(CLD[1], CLD[2], CLD[3]);

    /// <summary>
    /// The point's coordinates along the plane's first and second axis and its normal: XY gives
    /// (x, y, z), ZX (z, x, y), YZ (y, z, x); an inverted plane swaps the first two.
    /// </summary>
    private T3DPoint InPlane(TInp3DPoint p)
    {
        T3DPoint r = Math.Abs(Plane) switch
        {
            (int)CLDPlaneType.ZX => new T3DPoint(p.Z, p.X, p.Y),
            (int)CLDPlaneType.YZ => new T3DPoint(p.Y, p.Z, p.X),
            _ => new T3DPoint(p.X, p.Y, p.Z),
        };
        return Plane < 0 ? new T3DPoint(r.Y, r.X, r.Z) : r;
    }

    private double AngleOf(TInp3DPoint p)
    {
        T3DPoint v = InPlane(p), c = InPlane(Center);
        return STDef.ArcTan2(v.Y - c.Y, v.X - c.X) * STDef.RadToDeg;
    }

    #region ICLDCircleCommand Members
    public TInp3DPoint SP
    {
        get
        {
            ICLDMotionCommand prev = PrevMotion;
            return prev != null ? prev.EP : EP;
        }
    }
    public TInp3DPoint Center => new TInp3DPoint(CLD[4], CLD[5], CLD[6]);
    public TInp3DPoint IncCenter => new TInp3DPoint(Center.X - SP.X, Center.Y - SP.Y, Center.Z - SP.Z);
    public double R => CLD[7];
    public double RAbs => Math.Abs(R);
    /// <summary>
    /// The radius as ISO programs it: negative for an arc of more than 180 degrees.
    /// </summary>
    public double RIso => Ang > 180 ? -RAbs : RAbs;
    public int Dir => (int)CLD[8];
    public int Plane => (int)CLD[9];
    public double SAng => AngleOf(SP);
    public double EAng => AngleOf(EP);
    /// <summary>
    /// The sweep from SAng to EAng in the direction of travel, 0 to 360; equal start and end
    /// angles give a full circle.
    /// </summary>
    public double Ang
    {
        get
        {
            double a = Dir < 0 ? EAng - SAng : SAng - EAng;
            while (a <= 1e-9)
                a += 360;
            return a;
        }
    }
    public double Length => Math.Sqrt(Math.Pow(RAbs * Ang * STDef.DegToRad, 2) + Math.Pow(InPlane(EP).Z - InPlane(SP).Z, 2));
    public double HelixAng => STDef.ArcTan2(InPlane(EP).Z - InPlane(SP).Z, RAbs * Ang * STDef.DegToRad) * STDef.RadToDeg;
    #endregion

    #region ISTGeWatchable Members
    /// <summary>
    /// Draws the arc from the start point about the centre, with the centre and end point.
    /// </summary>
    public override void SaveToWatch(ISTGeWatch gw)
    {
        gw.OpenObject(Index.ToString() + "_" + Name);
        try
        {
            gw.StartCurve3d(SP);
            // A clockwise arc turns about the plane's negative normal.
            double s = (Plane < 0 ? -1 : 1) * (Dir < 0 ? 1 : -1);
            T3DPoint normal = Math.Abs(Plane) switch
            {
                (int)CLDPlaneType.ZX => new T3DPoint(0, s, 0),
                (int)CLDPlaneType.YZ => new T3DPoint(s, 0, 0),
                _ => new T3DPoint(0, 0, s),
            };
            gw.ArcTo3d(EP, Center, normal, RAbs);
            gw.StopCurve3d(false);
            gw.Point3d(EP, "EndPoint");
            gw.Point3d(Center, "CenterPoint");
            gw.SetProperty("Radius", R);
        }
        finally
        {
            gw.CloseObject();
        }
    }
    #endregion
}
