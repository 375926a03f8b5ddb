/*
 * Decodes a spindle command from CLD slots: the action from CLD[1], signed speed and direction
 * from CLD[2], gear range from CLD[3], speed mode from CLD[4] and the CSS value from CLD[5]. The
 * spindle ID comes from the named string field SpindleID.
 */
using SyleVia.App;
using SyleVia.SDK;

namespace SyleVia.App
{
    public class CLDSpindleCommand : CLDCommand, ICLDSpindleCommand
    {
        public CLDSpindleCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) 
            : base(ACLDFile, ANodeType, ANodeIndex)
        {
        }

        public string SpindleID => Str["SpindleID"];

        public CLDSpindleAction Action
        {
            get
            {
                switch ((int)CLD[1])
                {
                    case 71: return CLDSpindleAction.On;
                    case 72: return CLDSpindleAction.Off;
                    case 246: return CLDSpindleAction.Orient;
                    // Unknown action codes are reported as Off, so IsOff is also true for them.
                    default: return CLDSpindleAction.Off;
                }
            }
        }

        public bool IsOn => Action == CLDSpindleAction.On;
        public bool IsOff => Action == CLDSpindleAction.Off;
        public bool IsOrient => Action == CLDSpindleAction.Orient;

        public CLDSpindleSpeedMode SpeedMode
        {
            get
            {
                // Only the value 2 selects CSS; any other value, including 0, means RPM.
                return (int)CLD[4] == 2
                    ? CLDSpindleSpeedMode.CSS
                    : CLDSpindleSpeedMode.RPM;
            }
        }

        public bool IsRPM => SpeedMode == CLDSpindleSpeedMode.RPM;
        public bool IsCSS => SpeedMode == CLDSpindleSpeedMode.CSS;

        public CLDRotationDir RotationDir
        {
            // The sign of CLD[2] gives the direction: 500 is CW and -500 is CCW, and 0 counts as
            // CW.
            get => (int)CLD[2] >= 0 ? CLDRotationDir.CW : CLDRotationDir.CCW;
        }

        public bool IsClockwiseDir => RotationDir == CLDRotationDir.CW;

        /// <summary>
        /// Returned with its sign, so a CCW speed stored as -500 reads as -500, not 500.
        /// </summary>
        public double RPMValue => (double)CLD[2];

        public double CSSValue => (double)CLD[5];

        public int GearRange => (int)CLD[3];
    }
}
