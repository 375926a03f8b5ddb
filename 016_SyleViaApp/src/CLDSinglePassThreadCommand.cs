/*
 * Decodes a single-pass thread command from fixed CLD slots: orientation from CLD[1], step units
 * from CLD[2], step from CLD[3] and start angle from CLD[4]. The orientation and units flags
 * compare the cast enums, so codes outside those enums make all of them false.
 */
using SyleVia.App;
using SyleVia.SDK;

namespace SyleVia.App
{
    public class CLDSinglePassThreadCommand : CLDCommand, ICLDSinglePassThreadCommand
    {
        public CLDSinglePassThreadCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) 
            : base(ACLDFile, ANodeType, ANodeIndex)
        {
        }

        public CLDThreadOrient Orientation => (CLDThreadOrient)(int)CLD[1];

        public bool IsODThread => Orientation == CLDThreadOrient.OD;
        public bool IsIDThread => Orientation == CLDThreadOrient.ID;
        public bool IsFaceThread => Orientation == CLDThreadOrient.Face;

        public CLDThreadUnits Units => (CLDThreadUnits)(int)CLD[2];

        public bool StepIsDistance => Units == CLDThreadUnits.Distance;
        public bool StepIsTPU => Units == CLDThreadUnits.ThreadsPerUnit;

        /// <summary>
        /// How Step is read depends on Units, either as a distance or as threads per unit.
        /// </summary>
        public double Step => (double)CLD[3];

        public double StartAngle => (double)CLD[4];
    }
}
