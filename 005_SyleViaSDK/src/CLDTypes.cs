using System;
using System.Collections;

namespace SyleVia.SDK
{
    //CLDCommandType
    public enum CLDCmdType : uint
    {
        Unknown = 0,
        AxesBrake = 2012,
        Circle = 15000,
        Clamp = 1074,
        Comment = 1065,
        Coolnt = 1030,
        CutCom = 1007,
        Cycle = 1054,
        Delay = 1010,
        EDMMove = 16001,
        ExtCycle = 1053,
        Fedrat = 1009,
        Fini = 14000,
        From = 5003,
        GoHome = 17,
        Goto = 5005,
        Insert = 1046,
        Interpolation = 1047,
        LoadTl = 1055,
        MultiArc = 9014,
        MultiGoto = 9010,
        OpStop = 2003,          
        Origin = 1027,
        PPFun = 1079,
        PPrint = 1044,
        PartNo = 1045,
        PhysicGoto = 9013,
        Plane = 99,
        Power = 2018,
        Rapid = 2005,
        SelWorkpiece = 2011,
        SingleThread = 1037,
        Spindl = 1031,
        Stop = 2002,
        Structure = 2015,
        TLContact = 2017,
        Takeover = 2010,
        WaitSyncPoint = 2014,
        SyncAxes = 2016,
        Effector = 2019,
        // The start and the end of the project's data, which the translator handles. This source
        // gives no codes for them: these two values are assumed.
        FileData = 1,
        FileFin = 2,
    }

    public enum CLDFileType
    {
        Unknown,
        TechOperation,
        NCSub,
        CAMProject
    }

    public enum CLDFeedUnits
    {
        MPM,
        MPR,
        ConditionCode
    }

    /// <summary>
    /// A flag set, so a feed can combine kinds. Working is 0, and as a flag it is only the absence
    /// of all others; test it by equality, not HasFlag.
    /// </summary>
    [Flags]
    public enum CLDFeedKind
    {
        Working = 0,
        Rapid = 1,
        First = 2,
        Engage = 4,
        Retract = 8,
        Plunge = 16,
        Finish = 32,
        Next = 64,
        Return = 128,
        Approach = 256,
        Rapid5D = 512,
        TransitionOnSafe = 1024,
        ApproachFromSafe = 2048,
        ReturnToSafe = 4096,
        LongNext = 8192,
        ThreadPitch = 16384,
        /// <summary>
        /// Bit 30 is kept apart from the low sequential bits, so it can be OR-ed onto any kind.
        /// </summary>
        Overload = 0x40000000,  
    }

    //Plane Types for Plane command
    public enum CLDPlaneType
    {
        XY = 17,
        YZ = 19,
        ZX = 18,
        InvXY = -17,
        InvYZ = -19,
        InvZX = -18
    }

    public enum CLDRotationDir
    {
        Stopped,
        CW,
        CCW
    }

    public enum CLDSpindleAction
    {
        On,
        Off,
        Orient
    }

    public enum CLDSpindleSpeedMode
    {
        Unknown,
        RPM,
        CSS
    }

    public enum CLDThreadUnits
    {
        Distance,
        ThreadsPerUnit
    }

    public enum CLDThreadOrient
    {
        OD, ID, Face
    }

    public enum CLDOriginType
    {
        WorkpieceCS,
        LocalCS
    }

    public enum CLDOriginPositionMode
    {
        Stay,
        Turn,
        Move
    }

    public enum CLDEDMMotionMode
    {
        Rapid,
        Plain2D,
        Taper2D,
        MultiProf4D,
        CutsOnly4D
    }

    public enum CLDInterpMode
    {
        Unknown,
        Polar,
        Cylindrical,
        MultiAxis,
        Manual,
        Planar
    }

    public enum EDMRollMode
    {
        Off,
        Sharp,
        Conical,
        Cylindrical,
        Fixed
    }

    #region INamedProperty interface

    public enum NamedParamType
    {
        ptComplexType,
        ptInteger,
        ptFloat,
        ptDouble,
        ptBoolean,
        ptString,
        ptIntegerArray,
        ptFloatArray,
        ptDoubleArray,
        ptBooleanArray,
        ptStringArray,
        ptInt64,
        ptUnsigned
    }

    /// <summary>
    /// Names match the Flt, Int, Bol and Str indexer properties of INamedProperty.
    /// </summary>
    public enum CodeParamType
    {
        Flt,
        Int,
        Bol,
        Str
    }

    public interface IArrayNamedPropertyIndexer
    {
        INamedPropertiesCollection this[string PName] { get; }
    }

    public interface IFloatNamedPropertyIndexer
    {
        double this[string PName] { get; set; }
    }

    public interface IIntegerNamedPropertyIndexer
    {
        int this[string PName] { get; set; }
    }

    public interface IBooleanNamedPropertyIndexer
    {
        bool this[string PName] { get; set; }
    }

    public interface IStringNamedPropertyIndexer
    {
        string this[string PName] { get; set; }
    }
    #endregion

    #region IBinaryNCStorage interface

    public interface IBinaryNCStorage : INCStorage
    {
        void AppendBytes(byte[] b);
        byte[] ReadBytes(INCLabel pos, int byteCount);
        /// <summary>
        /// Positions are given as INCLabel, not as byte offsets.
        /// </summary>
        void PasteBytes(INCLabel pos, byte[] b);
        byte[] CutBytes(INCLabel pos, int byteCount);
    }
    #endregion

    #region ICLDFileList interface

    public interface ICLDFileList
    {
        int FileCount { get; }
        ICLDFile this[int Index] { get; }
    }
    #endregion

    #region ICLDFile interface

    public interface ICLDFileCmdIndexer
    {
        ICLDCommand this [int Index] {get;}
    }

    public interface ICLDFile
    {
        int CmdCount { get; }
        ICLDCommand this[int Index] { get; }
        ICLDFileCmdIndexer Cmd { get; }
        CLDCmdType GetCommandType(int Index);
        int IndexOfCmd(CLDCmdType CommandType, int SearchFrom, int SearchTo);
        int IndexOfCmdName(string CommandTypeName, int SearchFrom, int SearchTo);
        ICLDCommand FindCommand(CLDCmdType commandType, int searchFrom, int searchTo);
        ICLDCommand FindCommand(CLDCmdType commandType, int searchFrom);
        string Caption { get; }
        string ID { get; }
        CLDFileType FileType { get; }
        ICLDProject Project { get; }
        bool Enabled { get; }
        int Index { get; }
    }
    #endregion

    #region ICLDCommand interface

    public interface ICLDCommand: INamedProperty
    {
        CLDCmdType CmdType { get; }
        int CmdTypeCode { get; }
        string Caption { get; }
        int Index { get; }
        //Reference to CLDArray - array of all CAM-system commands for any file types 
        CLDArray CLD { get; }
        string CLDataS { get; }
        ICLDFile CLDFile { get; }
        ICLDTechOperation TechOperation { get; }
        ICLDSub CLDSub { get; }
        ICLDCommand Next { get; }
        ICLDCommand Prev { get; }
        ICLDMotionCommand NextMotion { get; }
        ICLDMotionCommand PrevMotion { get; }

        /// <summary>
        /// Find Next Command in the current element searching from this command
        /// </summary>
        /// <param name="commandType">Type of Command to search</param>
        /// <param name="offset">The IOC to offset from (can be negative)</param>
        /// <param name="commandCount">How many commands to search through</param>
        /// <returns>The found command reference</returns>
        ICLDCommand FindNextCommand(CLDCmdType commandType, int offset, int commandCount);

        /// <summary>
        /// Find Next Command in the current element searching from this command from this command to the end of the file
        /// </summary>
        /// <param name="commandType">Type of Command to search</param>
        /// <param name="offset">The IOC to offset from (can be negative)</param>
        /// <returns>The found command reference</returns>
        ICLDCommand FindNextCommand(CLDCmdType commandType, int offset);

        /// <summary>
        /// Find Next Command in the current element searching from this command from the beginning of the file to the end of the file
        /// </summary>
        /// <param name="commandType"> Type of Command to search</param>
        /// <returns>The found command reference</returns>
        ICLDCommand FindNextCommand(CLDCmdType commandType);

        /// <summary>
        /// Find Next Command in the current NC-Project from this command 
        /// </summary>
        /// <param name="commandType">Type of Command to search</param>
        /// <param name="fileOffset">The file IOC to offset from (can be negative)</param>
        /// <param name="cmdOffset">The command IOC to offset from (can be negative)</param>
        /// <param name="commandCount">How many commands to search through</param>
        /// <returns>The found command reference</returns>
        ICLDCommand FindNextCommandOfProject(CLDCmdType commandType, int fileOffset, int cmdOffset, int commandCount);

        /// <summary>
        /// Find Next Command in the current NC-Project from this command 
        /// </summary>
        /// <param name="commandType">Type of Command to search</param>
        /// <param name="offset">The IOC to offset from (can be negative)</param>
        /// <param name="commandCount">How many commands to search through</param>
        /// <returns>The found command reference</returns>
        ICLDCommand FindNextCommandOfProject(CLDCmdType commandType, int offset, int commandCount);

        /// <summary>
        /// Find Next Command in the current NC-Project from this command from this command to the beginning or to the end of the file
        /// </summary>
        /// <param name="commandType">Type of Command to search</param>
        /// <param name="offset">The IOC to offset from (can be negative)</param>
        /// <returns>The found command reference</returns>
        ICLDCommand FindNextCommandOfProject(CLDCmdType commandType, int offset);

        /// <summary>
        /// Find Next Command in the current NC-Project from this command from the beginning of the file to the end of the file
        /// </summary>
        /// <param name="commandType">Type of Command to search</param>
        /// <returns>The found command reference</returns>
        ICLDCommand FindNextCommandOfProject(CLDCmdType commandType);
    }

#if false // second copy of ICLDMotionCommand: the one built is in DataInterfaceBoundsSDK.cs (an ICLDCommand and ISTGeWatchable, as 016 implements it)
    public interface ICLDMotionCommand
    {
        /// <summary>
        /// End Position 3D coordinates
        /// </summary>
        TInp3DPoint EP { get; }
        ICLDMotionCommand NextMotion { get; }
        ICLDMotionCommand PrevMotion { get; }
    }
#endif
    #endregion

    #region ICLDInsertCommand interface

    public interface ICLDInsertCommand: ICLDCommand, INamedProperty
    {
        string Text { get; }
    }
    #endregion

    #region ICLDAxesBrakeCommand interface

    public interface ICLDAxesBrakeCommand : ICLDCommand, INamedProperty
    {
        int AxesCount { get; }
        ICLDBrakeAxesIndexer Axis { get; }
        IEnumerable Axes { get; }
        bool HasAxis(string ID);
    }

    public interface ICLDBrakeAxesIndexer
    {
        CLDAxisBrake this[int Index] { get; }

        CLDAxisBrake this[string ID] { get; }

        CLDAxisBrake A { get; }

        CLDAxisBrake B { get; }

        CLDAxisBrake C { get; }

        CLDAxisBrake C1 { get; }

        CLDAxisBrake C2 { get; }

        CLDAxisBrake E1 { get; }
        
        CLDAxisBrake E2 { get; }

        CLDAxisBrake E3 { get; }

    }
    #endregion

    #region ICLDCircleCommand interface

    /// <summary>
    /// True Centered Circle Command
    /// </summary>
    public interface ICLDCircleCommand : ICLDMotionCommand, ICLDCommand, INamedProperty, Geometry.VecMatrLib.ISTGeWatchable
    {
        /// <summary>
        /// Start Point of Circle
        /// </summary>
        TInp3DPoint SP { get; }

        /// <summary>
        /// Center of Circle
        /// </summary>
        TInp3DPoint Center { get; }

        TInp3DPoint IncCenter { get; }

        /// <summary>
        /// Circle Radius
        /// </summary>
        double R { get; }
        double RAbs { get; }
        double RIso { get; }
        /// <summary>
        /// Direction: 1 if CW, -1 if CCW
        /// </summary>
        int Dir { get; }
        /// <summary>
        /// Circle plane identifier (currentplane): see CLDPlaneType
        /// </summary>
        int Plane { get; }
        /// <summary>
        /// Circle Length
        /// </summary>
        double Length { get; }
        /// <summary>
        /// Sweep Angle for the Circle
        /// </summary>
        double Ang { get; }
        /// <summary>
        /// Circle Start Angle
        /// </summary>
        double SAng { get; }
        /// <summary>
        /// Circle End Angle
        /// </summary>
        double EAng { get; }
        /// <summary>
        /// Helix Angle for a Circle on the cylinder side surface
        /// </summary>
        double HelixAng { get; }
    }
    #endregion

    #region ICLDClampCommand interface

    public interface ICLDClampCommand: ICLDCommand, INamedProperty
    {
        int ClampID { get; }
        bool IsOn { get; }
        bool IsOff { get; }
        int Direction { get; }
    }
    #endregion

    #region ICLDCommentCommand interface

    public interface ICLDCommentCommand: ICLDCommand, INamedProperty
    {
        string Text { get; }
        string UpperCaseText { get; }

        /// <summary>
        /// True if post Comment() was called with IsOperationName parameter equal to True
        /// </summary>
        bool IsOperationName { get; }

        /// <summary>
        /// True if post Comment() was called with IsToolName parameter equal to True
        /// </summary>
        bool IsToolName { get; }
    }
    #endregion

    #region ICLDCoolantCommand interface

    public interface ICLDCoolantCommand: ICLDCommand, INamedProperty
    {
        bool IsOn { get; }
        bool IsOff { get; }
        int TubeCount { get; }
        ICLDCoolantTubeIndexer TubeIsOn { get; }
        int FirstEnabledTube { get; }
    }

    public interface ICLDCoolantTubeIndexer
    {
        bool this[int Index] {get;}
    }
    #endregion

    #region ICLDCutComCommand interface

    public interface ICLDCutComCommand : ICLDCommand, INamedProperty
    {
        bool IsOn { get; }
        bool IsOff { get; }
        bool IsLength { get; }
        bool IsRadius { get; }
        bool IsRightDirection { get; }
        bool IsLeftDirection { get; }
        int CorrectorNumber { get; }
    }
    #endregion

    #region ICLDCycleCommand interface

    public interface ICLDCycleCommand: ICLDCommand, INamedProperty
    {
        int CycleType { get; }
    }
    #endregion

    #region ICLDDelayCommand interface

    public interface ICLDDelayCommand: ICLDCommand, INamedProperty
    {
        double TimeSpan { get; }
    }
    #endregion

    #region ICLDEDMMoveCommand interface
    /// <summary>
    /// Linear Move for EDM
    /// </summary>
    public interface ICLDEDMMoveCommand : ICLDMotionCommand, ICLDCommand, INamedProperty, Geometry.VecMatrLib.ISTGeWatchable
    {
        CLDEDMMotionMode MotionMode { get; }
        /// <summary>
        /// True if this is rapid move
        /// </summary>
        bool IsRapidMove { get; }
        bool IsPlain2DMove { get; }
        bool IsTaper2DMove { get; }
        bool IsMultiProf4DMove { get; }
        bool IsCutsOnly4DMove { get; }
        ICLDEDMMoveSpan Lower { get; }
        ICLDEDMMoveSpan Upper { get; }
        double TaperAngle { get; }
        EDMRollMode RollMode { get; }
    }

    public interface ICLDEDMMoveSpan
    {
        bool IsCut { get; }
        bool IsArc { get; }
        TInp3DPoint EP { get; }
        TInp2DPoint Center { get; }
        double ArcR { get; }
        double RollR { get; }
    }
    #endregion

    #region ICLDEffectorCommand interface
    public interface ICLDEffectorCommand: ICLDCommand, INamedProperty
    {
        bool IsOn { get; }
        bool IsOff { get; }
        int EffectorID { get; }
    }
    #endregion

    #region ICLDInterpolationCommand interface
    public interface ICLDInterpolationCommand: ICLDCommand, INamedProperty
    {
        bool IsOn { get; }
        bool IsOff { get; }
        CLDInterpMode InterpMode { get; }
        int InterpType { get; }
        double CylRadius { get; }
    }
    #endregion
    
    #region ICLDLoadToolCommand interface

    public interface ICLDLoadToolCommand: ICLDCommand, INamedProperty
    {
        bool ToolChanged { get; }
        int Number { get; }
        int LCorNum { get; }
        int RCorNum { get; }
        int ConnectorIndex { get; }
        string RevolverID { get; }
        TInpLocation Overhang { get; }
        CLDPlaneType Plane { get; }
        double Durability { get; }
        IToolGeometry Geom { get; }
    }
    #endregion

    #region ICLDExtCycleCommand interface
    public interface ICLDExtCycleCommand: ICLDCommand, INamedProperty
    {
        bool IsOn { get; }
        bool IsOff { get; }
        bool IsCall { get; }
        int CycleType { get; }
        ICodeParametersOfCLDCommand Prm { get; }
    }
    #endregion

    #region ICLDExtCycle constants
    /// <summary>
    /// ICLDExtCycleCommand Cycle Type constants
    /// </summary>
    public static class CLDCycle
    {
        public const uint LatheFinishing = 400;
        public const uint LatheRoughing = 401;
        public const uint LatheGrooving = 402;
        public const uint LatheThreadingG76 = 403;
        public const uint LatheThreadingG92 = 404;

        public const uint Drill = 481;
        public const uint Face = 482;
        public const uint ChipRemoving = 483;
        public const uint ChipBreaking = 473;
        public const uint Tap = 484;
        public const uint Bore5 = 485;
        public const uint Bore6 = 486;
        public const uint Bore7 = 487;
        public const uint Bore8 = 488;
        public const uint Bore9 = 489;
        public const uint ThreadMill = 490;
        public const uint HolePocketing = 491;
        public const uint GrooveBoring = 492;
    }
    #endregion

}
