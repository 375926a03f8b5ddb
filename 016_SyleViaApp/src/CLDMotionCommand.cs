namespace SyleVia.App;

using SyleVia.SDK;
using Geometry.VecMatrLib;

/// <summary>
/// Base of the commands that move the tool; the end point comes from GetEP, which each motion
/// reads from its own CLD slots.
/// </summary>
public abstract class CLDMotionCommand : CLDCommand, ICLDMotionCommand, ISTGeWatchable
{
    public CLDMotionCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    protected abstract TInp3DPoint GetEP();

    #region ICLDMotionCommand Members
    public TInp3DPoint EP => GetEP();
    #endregion

    #region ISTGeWatchable Members
    /// <summary>
    /// Draws the move as a cut from the previous motion's end point; with no previous motion only
    /// the end point is drawn.
    /// </summary>
    public virtual void SaveToWatch(ISTGeWatch gw)
    {
        gw.OpenObject(Index.ToString() + "_" + Name);
        try
        {
            ICLDMotionCommand prev = PrevMotion;
            if (prev != null)
            {
                gw.StartCurve3d(prev.EP);
                gw.CutTo3d(EP);
                gw.StopCurve3d(false);
            }
            gw.Point3d(EP, "EndPoint");
        }
        finally
        {
            gw.CloseObject();
        }
    }
    #endregion
}
