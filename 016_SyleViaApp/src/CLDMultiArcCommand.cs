/*
 * Models an arc through a middle point to an end point, with all of its layout held in the owning
 * command's CLD array. Each CLDMultiArcPoint reads its position, rotation and flags from fixed
 * slots and builds one TCLDMultiArcAxis per axis entry; the end point takes its axis count from
 * slot 17, the middle point from slot 18. Axis entries start at slot 19 as (ID, value) pairs, with
 * the end-point pairs first and the middle-point pairs after them. The command builds both points
 * in its constructor and draws itself to a watch in SaveToWatch.
 */
namespace SyleVia.App;

using SyleVia.SDK;
using GeneralUtils.STDefLib;
using Geometry.VecMatrLib;
using System.Collections;

/// <summary>
/// Reads one axis pair from the owning command's CLD array; it stores only the command and
/// positions, so each access reads the current slot values.
/// </summary>
public class TCLDMultiArcAxis : CLDMultiMotionAxis
{
    protected CLDMultiArcCommand fCmd;
    protected int fIndex;
    protected int fStartAxisIndex;
    public TCLDMultiArcAxis(CLDMultiArcCommand Cmd, bool IsEndPoint, int Index)
    {
        fCmd = Cmd;
        fIndex = Index;
        if (IsEndPoint)
        {
            // End-point pairs come first, starting at slot 19.
            fStartAxisIndex = 19;
        }
        else
        {
            // Middle-point pairs follow the CLD[17] end-point pairs; with 3 end axes they start at
            // 19 + 2*3 = 25.
            fStartAxisIndex = (int)(19 + 2 * fCmd.CLD[17]);
        }
    }    
    #region CLDMultiMotionAxis Overrides
    public override string ID => fCmd.GetAxisID(IntID);
    /// <summary>
    /// Pair i sits at start + 2i for the ID and start + 2i + 1 for the value, so middle axis 1 with
    /// start 25 reads its ID from slot 27 and its value from slot 28.
    /// </summary>
    public override int IntID => (int)fCmd.CLD[2 * fIndex + fStartAxisIndex];
    public override double Value => fCmd.CLD[2 * fIndex + fStartAxisIndex + 1];
    #endregion
}

/// <summary>
/// One point of the arc, middle or end, exposing position, rotation, flags and axes; the indexers,
/// lookups and enumerator all work over the fAxes array built at construction.
/// </summary>
public class CLDMultiArcPoint : ICLDMultiArcPoint, ICLDMultiMotionAxesIndexer, ICLDMultiAxisArray, IEnumerable
{
    private CLDMultiArcCommand fCmd;
    private bool fIsEndPoint;
    private TCLDMultiArcAxis[] fAxes;

    public CLDMultiArcPoint(CLDMultiArcCommand Cmd, bool IsEndPoint)
    {
        fCmd = Cmd;
        fIsEndPoint = IsEndPoint;
        int axescount;
        // Axis counts are taken once here, so a later change to slots 17 or 18 does not resize
        // fAxes.
        if (IsEndPoint)
        {
            axescount = (int)fCmd.CLD[17];
        }
        else
        {
            axescount = (int)fCmd.CLD[18];
        }
        fAxes = new TCLDMultiArcAxis[axescount];
        for (int i = 0; i < axescount; i++)
        {
            fAxes[i] = new TCLDMultiArcAxis(Cmd, IsEndPoint, i);
        }
    }

    #region ICLDMultiArcPoint Members
    public TInp3DPoint P
    {
        get
        {
            // The end point uses slots 1-3 and the middle point slots 8-10.
            if (fIsEndPoint)
            {
                return new TInp3DPoint(fCmd.CLD[1], fCmd.CLD[2], fCmd.CLD[3]);
            }
            else
            {
                return new TInp3DPoint(fCmd.CLD[8], fCmd.CLD[9], fCmd.CLD[10]);
            }
        }
    }

    public TInpRotation N
    {
        get
        {
            // The end point uses slots 4-7 and the middle point slots 11-14.
            if (fIsEndPoint)
            {
                return new TInpRotation(fCmd.CLD[4], fCmd.CLD[5], fCmd.CLD[6], fCmd.CLD[7]);
            }
            else
            {
                return new TInpRotation(fCmd.CLD[11], fCmd.CLD[12], fCmd.CLD[13], fCmd.CLD[14]);
            }
        }
    }

    public BitArray MSFlags
    {
        get
        {
            // The flag slot is truncated to an int, and its 32 bits become the BitArray with the
            // least significant bit at index 0.
            int[] nums = new int[1];
            if (fIsEndPoint)
            {
                nums[0] = (int)fCmd.CLD[15];
            }
            else
            {
                nums[0] = (int)fCmd.CLD[16];
            }
            return new BitArray(nums);
        }
    }
    #endregion

    #region ICLDMultiAxisArray Members

    public int AxesCount => fAxes.Length;
    SyleVia.SDK.CLDMultiMotionAxis ICLDMultiMotionAxesIndexer.this[int Index]
    {
        get
        {
            // Out-of-range indexes are logged and return null instead of throwing.
            if (Index >= 0 && Index < fAxes.Length)
            {
                return fAxes[Index];
            }
            else
            {
                Log.Error(string.Format("{0}: axis index '{1}' out of bounds.", fCmd.Name, Index));
                return null;
            }
        }
    }

    /// <summary>
    /// Linear search that compares IDs with STDef.SameText; the first match wins, and -1 means no
    /// match.
    /// </summary>
    private int IndexOfAxisID(string ID)
    {
        for (int i = 0; i < fAxes.Length; i++)
        {
            if (STDef.SameText(fAxes[i].ID, ID))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Each named shortcut goes through the string indexer, so it is null when the point has no
    /// axis with that ID.
    /// </summary>
    public SyleVia.SDK.CLDMultiMotionAxis X => Axis["AxisXPos"];
    public SyleVia.SDK.CLDMultiMotionAxis Y => Axis["AxisYPos"];
    public SyleVia.SDK.CLDMultiMotionAxis Z => Axis["AxisZPos"];
    public SyleVia.SDK.CLDMultiMotionAxis A => Axis["AxisAPos"];
    public SyleVia.SDK.CLDMultiMotionAxis B => Axis["AxisBPos"];
    public SyleVia.SDK.CLDMultiMotionAxis C => Axis["AxisCPos"];
    public SyleVia.SDK.CLDMultiMotionAxis C1 => Axis["AxisC1Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis C2 => Axis["AxisC2Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis A1 => Axis["AxisA1Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis A2 => Axis["AxisA2Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis A3 => Axis["AxisA3Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis A4 => Axis["AxisA4Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis A5 => Axis["AxisA5Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis A6 => Axis["AxisA6Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis E1 => Axis["ExtAxis1Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis E2 => Axis["ExtAxis2Pos"];
    public SyleVia.SDK.CLDMultiMotionAxis E3 => Axis["ExtAxis3Pos"];

    SyleVia.SDK.CLDMultiMotionAxis ICLDMultiMotionAxesIndexer.this[string ID]
    {
        get
        {
            // Unknown IDs return null without logging, unlike the integer indexer.
            int index = IndexOfAxisID(ID);
            if (index >= 0)
                return fAxes[index];
            else
                return null;
        }
    }
    public bool HasAxis(string ID) => IndexOfAxisID(ID) >= 0;

    public ICLDMultiMotionAxesIndexer Axis => this;
    public IEnumerable Axes => this;
    #endregion

    #region IEnumerable Members
    public IEnumerator GetEnumerator()
    {
        return new MultiMotionAxesEnumerator(this);
    }
    #endregion
}

/// <summary>
/// The motion command that owns both points; its end point EP is the end point's slots 1-3.
/// </summary>
public class CLDMultiArcCommand : CLDMotionCommand, ICLDMultiArcCommand
{
    private CLDMultiArcPoint fMidP;
    private CLDMultiArcPoint fEndP;

    public CLDMultiArcCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
        // Both points read CLD slots 17 and 18 here, so their axis arrays match the data present
        // at construction.
        fMidP = new CLDMultiArcPoint(this, false);
        fEndP = new CLDMultiArcPoint(this, true);
    }

    protected override TInp3DPoint GetEP()
    {
        return fEndP.P;
    }

    #region ICLDMultiArcCommand Members

    public ICLDMultiArcPoint EndP => fEndP;

    public ICLDMultiArcPoint MidP => fMidP;

    /// <summary>
    /// Time, center, radius and angle come from named float values, not from CLD slots.
    /// </summary>
    public double Time => Flt["Time"];

    /// <summary>
    /// The center combines position Pc.X-Z with plane normal Pc.NX-NZ, and all six are read on
    /// every access.
    /// </summary>
    public TInp5DPoint Center => new TInp5DPoint(Flt["Pc.X"], Flt["Pc.Y"], Flt["Pc.Z"], Flt["Pc.NX"], Flt["Pc.NY"], Flt["Pc.NZ"]);

    public double R => Flt["R"];

    public double Ang => Flt["Ang"];
    #endregion

    #region ISTGeWatchable Members
    public override void SaveToWatch(ISTGeWatch gw)
    {
        // The watch object is named by index then name, so index 12 gives "12_" followed by Name.
        gw.OpenObject(Index.ToString() + "_" + Name);
        try
        {
            // The arc curve is drawn only when a previous motion supplies its start point; the
            // points, center, normal and radius are emitted either way.
            ICLDMotionCommand prev = PrevMotion;
            if (prev != null)
            {
                gw.StartCurve3d(prev.EP);
                gw.ArcTo3d(MidP.P, EndP.P);
                gw.StopCurve3d(false);
            }
            gw.Point3d(EndP.P, "EndPoint");
            gw.Point3d(MidP.P, "MiddlePoint");
            TInp5DPoint c = Center;
            gw.Point3d(c.P, "CenterPoint");
            gw.Arrow3d(c.P.X, c.P.Y, c.P.Z, c.N.X, c.N.Y, c.N.Z, "PlaneNormal");
            gw.SetProperty("Radius", R);
        }
        finally
        {
            // The finally block keeps OpenObject and CloseObject paired even if a drawing call
            // throws.
            gw.CloseObject();
        }
    }
    #endregion
}
