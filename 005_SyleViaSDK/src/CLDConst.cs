/*
 * Holds the numeric command codes of the CL data format and helpers that map them to and from
 * enums. It also holds a 1-based numeric array with name lookup and classifiers for command kinds.
 * PlaneCodeToType turns plane codes into CLDPlaneType, and the CLDCmdType casts rely on the enum
 * values being the codes themselves. CLDArray keeps slot 0 of its values unused and resolves names
 * against a parallel name array, which a callback can fill lazily before the first lookup. The
 * extension methods split command types into motion commands and feed/rapid commands.
 */
namespace SyleVia.SDK
{
    public static class CLDConst
    {
        /// <summary>
        /// Record codes for whole commands; the trailing notes list the attribute values tied to
        /// each record.
        /// </summary>
        public const int WCircle              = 15000;          // moveType='circle'
        public const int WComment             = 1065;           // any PP command
        public const int WCoolnt              = 1030;           // cutterCompensationType='off'
        public const int WCutCom              = 1007;           // motionType='TLOn', 'TLOff', 'TLNormal', 'TLRight', 'TLLeft'
        public const int WExtendedCycle       = 1053;           // WCycle
        public const int WCycle               = 1054;           // cycleType='undefined', 'drill', 'drillDwell', 'drillDeep', 'tap', 'rigidTap', ...
        public const int WDelay               = 1010;           // any PP command
        public const int WFedrat              = 1009;           // vectorType='primary', 'secondary'
        public const int WFini                = 14000;          // PP file finish
        public const int WFrom                = 5003;           // moveMode='rapid', 'rapidDistance', 'rapidSafe'
        public const int WGoHome              = 17;             // goHome
        public const int WInsert              = 1046;           // insertWordType='systemSub', 'userSub', 'userText'
        public const int WInterpolation       = 1047;           // interpolationMode='linear', 'circularCW', 'circularCCW'
        public const int WGoTo                = 5005;           // moveMode='rapid', 'rapidDistance', 'rapidSafe'
        public const int WLoadTl              = 1055;           // adjustRegister='length', 'both'
        public const int WOpStop              = 2003;           // pauseType='optional', 'mandatory'
        public const int WOrigin              = 1027;           // Write Origin Operation Type
        public const int WPartNo              = 1045;           // (n/a)
        public const int WPlane               = 99;             // Write Motion Alignment Type
        public const int WPPFun               = 1079;           // msub
        public const int WPPrint              = 1044;           // Write Output String
        public const int WRapid               = 2005;           // moveMode='rapid', 'rapidDistance', 'rapidSafe'
        public const int WSpindl              = 1031;           // spindleAction='off', 'on', 'forward'
        public const int WStop                = 2002;           // pauseType='optional', 'mandatory'
        public const int WSinglePassThread    = 1037;           // cycleType='threadOneCycleFirst'
        /// <summary>
        /// WAbsMov has the same value as WGoTo, so any code comparison treats the two as one
        /// command, and they cannot both appear as separate cases in one switch.
        /// </summary>
        public const int WAbsMov              = 5005;           // moveType='normal', 'rapid',  motionType='mlNormal', 'mlRapid'
        public const int WTakeover            = 2010;           // takeover operation
        public const int WSelWorkpiece        = 2011;           // select workpiece operation
        public const int WAxesBrake           = 2012;           //  operation of axes brakeing
        // sync ops
        public const int WWaitSyncPoint       = 2014;           // wait for sync point
        public const int WSyncAxes            = 2016;           // sync axes operation
        public const int WTLContact           = 2017;           // contact tool tip with workpiece
        // CLDataWin group constants
        public const int WBore                = 82;
        public const int WBrkChp              = 288;
        public const int WDrill               = 163;
        public const int WFace                = 81;
        public const int WBore5               = 209;
        public const int WBore6               = 210;
        public const int WBore7               = 211;
        public const int WBore8               = 212;
        public const int WBore9               = 213;
        public const int WMM                  = 312;
        public const int WInch                = 313;
        public const int WMmpm                = 315;
        public const int WMmpr                = 316;
        public const int WOn                  = 71;
        public const int WOff                 = 72;
        public const int WXYPlan              = 33;
        public const int WYZPlan              = 37;
        public const int WZXPlan              = 41;
        public const int WInvXYPlan           = 133;
        public const int WInvYZPlan           = 137;
        public const int WInvZXPlan           = 141;
        public const int WRgt                 = 24;
        public const int WLeft                = 8;
        public const int WStartSub            = 50;
        public const int WEndSub              = 51;
        public const int WCallSub             = 52;
        public const int WEDMConditions       = 56;
        public const int WTechInfo            = 58;
        public const int WEndTechInfo         = 59;
        public const int WLatheFinishing      = 400;
        public const int WLatheRoughing       = 401;
        public const int WLatheGrooving       = 402;
        public const int WLatheThreading      = 403;
        public const int WLatheThreadingG92   = 404;
        public const int W5DDrill             = 481;
        public const int W5DFace              = 482;
        public const int W5DChipRemoving      = 483;
        public const int W5DChipBreaking      = 473;
        public const int W5DTap               = 484;
        public const int W5DBore5             = 485;
        public const int W5DBore6             = 486;
        public const int W5DBore7             = 487;
        public const int W5DBore8             = 488;
        public const int W5DBore9             = 489;
        public const int W5DThreadMill        = 490;
        public const int W5DHolePocketing     = 491;
        public const int W5DGrooveBoring      = 492;
        public const int WProbingCycle        = 500;            // probingCycle='...'
        public const int WWeldPointCycle      = 550;            // weldPointCycle='...'
        public const int WBarFeedingCycle     = 600;            // barFeedingCycle='...'
        public const int WSubSpindleCycle     = 601;            // subSpindleCycle='...'
        public const int WMultiGoto           = 9010;           // moveMode='rapid', 'rapidDistance', 'rapidSafe'
        public const int WPhysicGoto          = 9013;           // moveMode='rapid', 'rapidDistance', 'rapidSafe'
        public const int WMultiArc            = 9014;
        public const int WEDMMove             = 16001;          // EDM Move
        public const int WInterpCartesian     = 9020;           // interpolation='cartesian'
        public const int WInterpPolar         = 9021;           // interpolation='polar'
        public const int WInterpCylindrical   = 9022;           // interpolation='cylindrical'
        public const int WInterpMultiAxis     = 9023;           // interpolation='multiAxis'

        #region Enums to codes and vice versa

        /// <summary>
        /// The enum value is the code itself, so the cast needs no table; a new CLDCmdType member
        /// must be given its code as its numeric value.
        /// </summary>
        public static uint CLDCmdTypeToCode(CLDCmdType CmdType)
        {
            return (uint)CmdType;
        }

        /// <summary>
        /// The cast does not check the code, so an unknown code yields a CLDCmdType value that
        /// matches no named member rather than an error.
        /// </summary>
        public static CLDCmdType CodeToCLDCmdType(uint Code)
        {
            return (CLDCmdType)Code;
        }

        /// <summary>
        /// Maps the six plane codes, including the inverted planes; for example 137 gives InvYZ.
        /// </summary>
        public static CLDPlaneType PlaneCodeToType(int Code)
        {
            switch (Code)
            {
                case WXYPlan:
                    return CLDPlaneType.XY;
                case WYZPlan:
                    return CLDPlaneType.YZ;
                case WZXPlan:
                    return CLDPlaneType.ZX;
                case WInvXYPlan:
                    return CLDPlaneType.InvXY;
                case WInvYZPlan:
                    return CLDPlaneType.InvYZ;
                case WInvZXPlan:
                    return CLDPlaneType.InvZX;
            }
            // Any other code, including 0, falls back to XY rather than failing.
            return CLDPlaneType.XY;
        }

        #endregion
    }
    /// <summary>
    /// Numeric parameters addressed from 1 to Count, by position or by name; a bad position or
    /// unknown name logs an error and yields 0 instead of throwing.
    /// </summary>
    public class CLDArray
    {
        /// <summary>
        /// Slot 0 is never read through the indexers, so Values holds Count + 1 items.
        /// </summary>
        protected InpNumber[] Values;
        /// <summary>
        /// Names runs parallel to Values, so a name at position i selects Values[i].
        /// </summary>
        protected string[] Names;
        /// <summary>
        /// Callback that fills Names on the first lookup; the constructor leaves it null.
        /// </summary>
        protected InitNamesProc fInitNamesProc;

        public CLDArray()
        {
            Values = null;
            Names = null;
            this.fInitNamesProc = null;
        }

        /// <summary>
        /// Returns the position of the first name that matches, ignoring case, or -1 when no names
        /// are known or none match.
        /// </summary>
        private int IndexOf(string Name)
        {
            if (Names == null)
            {
                // The callback is tried only while Names is still null; if it leaves Names null,
                // the lookup fails with -1.
                if (fInitNamesProc != null)
                {
                    fInitNamesProc();
                }
            }

            if (Names != null)
            {
                for (int i = 0; i < Names.Length; i++)
                {
                    if (GeneralUtils.STDefLib.STDef.SameText(Names[i], Name))
                        return i;
                }
            }

            return -1;
        }

        public int Count
        {
            get
            {
                // One less than the length because slot 0 is reserved; for example a 4-element
                // Values gives Count 3 and valid indexes 1 to 3, and a null array gives 0.
                if (Values != null)
                    return Values.Length - 1;
                else
                    return 0;
            }
        }

        public InpNumber this[int Index]
        {
            get
            {
                // Index 0 and anything above Count are rejected, so with Count 3 both this[0] and
                // this[4] log and return 0.
                if (Index > 0 && Index <= Count)
                    return Values[Index];
                else
                {
                    Log.Error($"CLD array index '{Index}' out of bounds [1..{Count}]");
                    return (InpNumber)0;
                }
            }
        }
        public InpNumber this[string Name]
        {
            get
            {
                int idx = IndexOf(Name);
                // A name found at position 0 of Names is rejected like a missing one, as is the -1
                // from a failed lookup.
                if (idx > 0 && idx <= Count)
                    return Values[idx];
                else
                {
                    Log.Error($"CLD array parameter identifier '{Name}' not found");
                    return (InpNumber)0;
                }
            }
        }
    }

    // NOTE: This file contains extension methods for CLDCmdType enum.
    // It uses classes and methods defined in SyleVia.SDK,
    // therefore it belongs to this project and not to GeneralUtils.STDefLib project.

    /// <summary>
    /// Extension class for type 'CLDCmdType'
    /// </summary>
    public static class CLDCmdTypeExtensions
    {
        /// <summary>
        /// Returns <see langword="true"/> if 'CLDCmdType' type is 'CLDMoveCommand'
        /// </summary>
        public static bool IsMovement(this CLDCmdType cmdType)
        {
            // Only these nine command types count as motion; Fedrat and Rapid are handled by
            // IsMoveVelocity instead.
            switch (cmdType)
            {
                case CLDCmdType.GoHome:
                case CLDCmdType.Origin:
                case CLDCmdType.From:
                case CLDCmdType.Goto:
                case CLDCmdType.MultiGoto:
                case CLDCmdType.PhysicGoto:
                case CLDCmdType.MultiArc:
                case CLDCmdType.Circle:
                case CLDCmdType.EDMMove:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Exactly Fedrat and Rapid return true; IsMovement returns false for both, so a caller
        /// that needs either kind must test both methods.
        /// </summary>
        public static bool IsMoveVelocity(this CLDCmdType cmdType)
        {
            // Fedrat & Rapid inherited from CLDMoveCommand (so they have additional properties)
            if (cmdType == CLDCmdType.Fedrat || cmdType == CLDCmdType.Rapid)
                return true;
            return false;
        }
    }
}
