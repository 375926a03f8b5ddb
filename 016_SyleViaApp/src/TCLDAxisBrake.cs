/*
 * Describes one axis brake within a CLDAxesBrakeCommand, reading two CLD slots per axis: brake i
 * takes its axis ID from slot 2 + 2i and its state from slot 3 + 2i, so brake 1 reads slots 4 and
 * 5.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class TCLDAxisBrake : CLDAxisBrake
{
    private CLDAxesBrakeCommand fCmd;
    private int fIndex;

    public TCLDAxisBrake(CLDAxesBrakeCommand Cmd, int Index)
    {
        fCmd = Cmd;
        fIndex = Index;
    }

    #region CLDAxisBrake Overrides
    public override int IntID => (int)fCmd.CLD[2 + fIndex * 2];
    public override string ID => fCmd.GetAxisID(IntID);
    public override bool StateIsOn => (int)fCmd.CLD[3 + fIndex * 2] == 71;
    #endregion

}
