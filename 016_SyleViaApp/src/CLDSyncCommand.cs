/*
 * Holds two sync commands: a wait on a sync point, given by index in CLD slot 1 and by ID under
 * SyncPointID, and an axis coupling switched on or off by slot 1. The coupling names its two axes
 * under Axis1 and Axis2.
 */
namespace SyleVia.App;

using SyleVia.SDK;

#region CLDSyncWaitCommand Class
public class CLDSyncWaitCommand : CLDCommand, ICLDSyncWaitCommand
{
    public CLDSyncWaitCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
    #region ICLDSyncWaitCommand Members
    public int PointIndex => (int)CLD[1];
    public string PointID => Str["SyncPointID"];
    #endregion
}
#endregion

#region CLDSyncAxesCommand Class
public class CLDSyncAxesCommand : CLDCommand, ICLDSyncAxesCommand
{
    public CLDSyncAxesCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
    #region ICLDSyncAxesCommand Members
    public bool IsOn => (int)CLD[1] == 71;
    public bool IsOff => (int)CLD[1] == 72;
    public string FirstAxisID => Str["Axis1"];
    public string SecondAxisID => Str["Axis2"];
    #endregion
}
#endregion
