namespace SyleVia.App;

using SyleVia.SDK;
using GeneralUtils.STDefLib;
using STInpCLDataCommands;
using System.Collections;

/// <summary>
/// The position of one machine axis in a multi-axis move; axis i is the machine's axis i, and its
/// value is CLD[10 + i].
/// </summary>
public class TCLDMultiMotionAxis : CLDMultiMotionAxis
{
    protected CLDMultiMotionCommand fCmd;
    protected int fIndex;
    public TCLDMultiMotionAxis(CLDMultiMotionCommand Cmd, int Index)
    {
        fCmd = Cmd;
        fIndex = Index;
    }
    #region CLDMultiMotionAxis Overrides
    public override string ID => fCmd.GetAxisID(IntID);
    public override int IntID => fIndex;
    public override double Value => fCmd.CLD[10 + fIndex];
    #endregion
}

/// <summary>
/// An axis of an origin command; CLD[1..23] hold the coordinate systems, so axis i is CLD[24 + i].
/// </summary>
public class TCLDOriginAxis : TCLDMultiMotionAxis
{
    public TCLDOriginAxis(CLDMultiMotionCommand Cmd, int Index) : base(Cmd, Index)
    {
    }
    public override double Value => fCmd.CLD[24 + fIndex];
}

/// <summary>
/// A move given in every machine axis as well as by tool position: the end point is CLD[1..3], the
/// orientation CLD[4..7], the machine state flags CLD[8] and the time CLD[9]; one axis object per
/// axis of the project's machine.
/// </summary>
public class CLDMultiMotionCommand : CLDMotionCommand, ICLDMultiMotionCommand, ICLDMultiMotionAxesIndexer, ICLDMultiAxisArray, IEnumerable
{
    private TCLDMultiMotionAxis[] fAxes;

    public CLDMultiMotionCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    protected virtual TCLDMultiMotionAxis CreateAxis(CLDMultiMotionCommand Cmd, int Index)
    {
        return new TCLDMultiMotionAxis(Cmd, Index);
    }

    /// <summary>
    /// Built on first use, one per machine axis; a project without CAM info gives none.
    /// </summary>
    private TCLDMultiMotionAxis[] AxesArray
    {
        get
        {
            if (fAxes == null)
            {
                int count = 0;
                if (fCmd.CLDFile.Project.ProjectInfo is ICAMProjectInfo theInfo)
                    count = theInfo.Machine.AxesCount;
                fAxes = new TCLDMultiMotionAxis[count];
                for (int i = 0; i < count; i++)
                    fAxes[i] = CreateAxis(this, i);
            }
            return fAxes;
        }
    }

    protected override TInp3DPoint GetEP() => new TInp3DPoint(CLD[1], CLD[2], CLD[3]);

    #region ICLDMultiMotionCommand Members
    public virtual TInpRotation EN => new(CLD[4], CLD[5], CLD[6], CLD[7]);
    public virtual BitArray MSFlags => new(new int[] { (int)CLD[8] });
    public virtual double Time => CLD[9];
    public int AxesCount => AxesArray.Length;
    public ICLDMultiMotionAxesIndexer Axis => this;
    public IEnumerable Axes => this;
    public bool HasAxis(string ID) => IndexOfAxisID(ID) >= 0;
    #endregion

    #region ICLDMultiMotionAxesIndexer Members
    /// <summary>
    /// An out-of-range index is logged and returns null, as in the multi-arc points.
    /// </summary>
    CLDMultiMotionAxis ICLDMultiMotionAxesIndexer.this[int Index]
    {
        get
        {
            if (Index >= 0 && Index < AxesArray.Length)
                return AxesArray[Index];
            Log.Error($"{Name}: axis index '{Index}' out of bounds.");
            return null;
        }
    }

    private int IndexOfAxisID(string ID)
    {
        for (int i = 0; i < AxesArray.Length; i++)
            if (STDef.SameText(AxesArray[i].ID, ID))
                return i;
        return -1;
    }

    CLDMultiMotionAxis ICLDMultiMotionAxesIndexer.this[string ID]
    {
        get
        {
            int index = IndexOfAxisID(ID);
            return index >= 0 ? AxesArray[index] : null;
        }
    }

    public CLDMultiMotionAxis X => Axis["AxisXPos"];
    public CLDMultiMotionAxis Y => Axis["AxisYPos"];
    public CLDMultiMotionAxis Z => Axis["AxisZPos"];
    public CLDMultiMotionAxis A => Axis["AxisAPos"];
    public CLDMultiMotionAxis B => Axis["AxisBPos"];
    public CLDMultiMotionAxis C => Axis["AxisCPos"];
    public CLDMultiMotionAxis C1 => Axis["AxisC1Pos"];
    public CLDMultiMotionAxis C2 => Axis["AxisC2Pos"];
    public CLDMultiMotionAxis A1 => Axis["AxisA1Pos"];
    public CLDMultiMotionAxis A2 => Axis["AxisA2Pos"];
    public CLDMultiMotionAxis A3 => Axis["AxisA3Pos"];
    public CLDMultiMotionAxis A4 => Axis["AxisA4Pos"];
    public CLDMultiMotionAxis A5 => Axis["AxisA5Pos"];
    public CLDMultiMotionAxis A6 => Axis["AxisA6Pos"];
    public CLDMultiMotionAxis E1 => Axis["ExtAxis1Pos"];
    public CLDMultiMotionAxis E2 => Axis["ExtAxis2Pos"];
    public CLDMultiMotionAxis E3 => Axis["ExtAxis3Pos"];
    #endregion

    public IEnumerator GetEnumerator()
    {
        return new MultiMotionAxesEnumerator(this);
    }
}
