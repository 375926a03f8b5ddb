/*
 * Reads an EDM move command. Two span objects, lower and upper, share the command's CLD array and
 * pick their slots by fIsTop. The lower span uses type CLD[2], end point 4 to 6, center 10 to 11,
 * arc radius 14 and roll radius 18; the upper span uses 3, 7 to 9, 12 to 13, 15 and 19. The
 * command's own end point is the lower span's end point. Taper angle and roll mode sit in CLD[16]
 * and CLD[17].
 */
using SyleVia.SDK;
using Geometry.VecMatrLib;

namespace SyleVia.App
{
    public class CLDEDMMoveSpan : ICLDEDMMoveSpan
    {
        CLDEDMMoveCommand fCmd;
        /// <summary>
        /// Picks the upper contour's slots when true and the lower contour's slots when false.
        /// </summary>
        bool fIsTop;

        public CLDEDMMoveSpan(CLDEDMMoveCommand Cmd, bool IsTop)
        {
            fCmd = Cmd;
            fIsTop = IsTop;
        }

        /// <summary>
        /// Span type 0 means a cut and 1 means an arc; any other code makes both false.
        /// </summary>
        public bool IsCut => !fIsTop ? (int)fCmd.CLD[2] == 0 : (int)fCmd.CLD[3] == 0;
        public bool IsArc => !fIsTop ? (int)fCmd.CLD[2] == 1 : (int)fCmd.CLD[3] == 1;

        public TInp3DPoint EP 
            => !fIsTop
                ?  new TInp3DPoint((double)fCmd.CLD[4], (double)fCmd.CLD[5], (double)fCmd.CLD[6])
                :  new TInp3DPoint((double)fCmd.CLD[7], (double)fCmd.CLD[8], (double)fCmd.CLD[9]);

        public TInp2DPoint Center 
            => !fIsTop
                ? new TInp2DPoint((double)fCmd.CLD[10], (double)fCmd.CLD[11])
                : new TInp2DPoint((double)fCmd.CLD[12], (double)fCmd.CLD[13]);

        public double ArcR => (double)(fIsTop ? fCmd.CLD[15] : fCmd.CLD[14]);
        public double RollR => (double)(fIsTop ? fCmd.CLD[19] : fCmd.CLD[18]);
    }

    public class CLDEDMMoveCommand : CLDMotionCommand, ICLDEDMMoveCommand
    {
        CLDEDMMoveSpan fLower;
        CLDEDMMoveSpan fUpper;

        public CLDEDMMoveCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) 
            : base(ACLDFile, ANodeType, ANodeIndex)
        {
            fLower = new CLDEDMMoveSpan(this, false);
            fUpper = new CLDEDMMoveSpan(this, true);
        }

        /// <summary>
        /// Reads the lower span's slots 4 to 6, so the motion end point always equals Lower.EP.
        /// </summary>
        protected override TInp3DPoint GetEP() 
            => new TInp3DPoint((double)CLD[4], (double)CLD[5], (double)CLD[6]);

        /// <summary>
        /// CLD[1] is cast straight to the enum, and the Is* flags below compare against it.
        /// </summary>
        public CLDEDMMotionMode MotionMode => (CLDEDMMotionMode)(int)CLD[1];

        public bool IsRapidMove => MotionMode == CLDEDMMotionMode.Rapid;
        public bool IsPlain2DMove => MotionMode == CLDEDMMotionMode.Plain2D;
        public bool IsTaper2DMove => MotionMode == CLDEDMMotionMode.Taper2D;
        public bool IsMultiProf4DMove => MotionMode == CLDEDMMotionMode.MultiProf4D;
        public bool IsCutsOnly4DMove => MotionMode == CLDEDMMotionMode.CutsOnly4D;

        public ICLDEDMMoveSpan Lower => fLower;
        public ICLDEDMMoveSpan Upper => fUpper;

        public double TaperAngle => (double)CLD[16];
        public EDMRollMode RollMode => (EDMRollMode)(int)CLD[17];
    }
}
