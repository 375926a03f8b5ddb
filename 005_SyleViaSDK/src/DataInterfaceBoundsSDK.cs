using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Collections;
using Geometry.VecMatrLib;


namespace SyleVia.SDK
{
    public delegate void InitNamesProc();

    /// <summary>
    /// A collection is itself a named property, so it can be nested inside another property tree.
    /// </summary>
    public interface INamedPropertiesCollection : INamedProperty
    {
        INamedProperty this[int Index] { get; }
        int TopItem { get; }

        string CollectionKeyField { get; }
        string CollectionKeyValueField { get; }
    }

    /// <summary>
    /// Values can be read or written either through the ValueAs properties on this node or through
    /// the indexers, which look up a child by name.
    /// </summary>
    public interface INamedProperty
    {
        INamedProperty FindChild(string Name);
        INamedProperty GetNextChild(INamedProperty ChildParam);

        INamedProperty Parent { get; }
        string Name { get; }
        NamedParamType SimpleType { get; }

        string ValueAsString { get; set; }
        double ValueAsDouble { get; set; }
        int ValueAsInteger { get; set; }
        bool ValueAsBoolean { get; set; }

        INamedPropertyIndexer Ptr { get; }
        IArrayNamedPropertyIndexer Arr { get; }
        IStringNamedPropertyIndexer Str { get; }
        IIntegerNamedPropertyIndexer Int { get; }
        IFloatNamedPropertyIndexer Flt { get; }
        IBooleanNamedPropertyIndexer Bol { get; }
    }

    /// <summary>
    /// Labels are IDisposable, so a label that is no longer needed should be disposed rather than
    /// only dropped.
    /// </summary>
    public interface INCLabel : IDisposable
    {
        /// <summary>
        /// SnapMode decides which side of inserted text the label stays on when text is pasted
        /// exactly at its position.
        /// </summary>
        NCLabelSnapMode SnapMode { get; set; }
        void SnapToLeft();
        void SnapToRight();
        string Comment { get; set; }
        Object Data { get; set; }
    }

    /// <summary>
    /// Labels mark positions in the output; AddLabel takes a byte offset relative to an existing
    /// label, so a label removed with RemoveLabel should not be passed as an anchor afterwards.
    /// </summary>
    public interface INCStorage
    {
        TNCStorageType StorageType { get; }
        Int32 ID { get; }
        TNCFile NCFile { set; get; }
        INCLabel StorageStart { get; }
        INCLabel StorageEnd { get; }
        INCLabel AddLabel(INCLabel label, Int32 byteOffset);
        void RemoveLabel(INCLabel label);
        void SaveToFile(String FileName, System.Text.Encoding encoding);
        void Flush();
    }

    /// <summary>
    /// All position-based reads and edits take an INCLabel rather than a raw offset, so a position
    /// stays tied to its label when text around it is pasted or cut.
    /// </summary>
    public interface ITextNCStorage : INCStorage
    {
        void AppendString(String s);
        String ReadString(INCLabel pos, int charCount);
        String ReadLine(INCLabel pos);
        void PasteString(INCLabel pos, String s);
        String CutString(INCLabel pos, int charCount);

    }

    /// <summary>
    /// Motion commands are also INamedProperty and ISTGeWatchable, so they can be passed wherever
    /// those types are expected.
    /// </summary>
    public interface ICLDMotionCommand : ICLDCommand, INamedProperty, ISTGeWatchable
    {
        TInp3DPoint EP { get; }
    }

    public interface ICLDMoveVelocityCommand : ICLDCommand, INamedProperty
    {
        Boolean IsRapid { get; }
        CLDFeedKind FeedKind { get; }
        Int32 FeedCode { get; }
        CLDFeedUnits FeedUnits { get; }
        double FeedValue { get; }
    }

    public interface ICLDMultiArcCommand : ICLDCommand, INamedProperty, ICLDMotionCommand
    {
        ICLDMultiArcPoint EndP { get; }
        ICLDMultiArcPoint MidP { get; }
        Double Time { get; }
        TInp5DPoint Center { get; }
        Double R { get; }
        Double Ang { get; }
    }

    public interface ICLDMultiArcPoint
    {
        TInp3DPoint P { get; }
        TInpRotation N { get; }
        BitArray MSFlags { get; }
        Int32 AxesCount { get; }
        ICLDMultiMotionAxesIndexer Axis { get; }
        IEnumerable Axes { get; }
        Boolean HasAxis(String ID);
    }

    public interface ICLDMultiAxisArray
    {
        Int32 AxesCount { get; }
        ICLDMultiMotionAxesIndexer Axis { get; }
    }

    /// <summary>
    /// Each axis can be reached by position or by ID; the named properties are fixed shortcuts for
    /// common axis IDs.
    /// </summary>
    public interface ICLDMultiMotionAxesIndexer
    {
        CLDMultiMotionAxis this[Int32 Index] { get; }
        CLDMultiMotionAxis this[String ID] { get; }

        CLDMultiMotionAxis X { get; }
        CLDMultiMotionAxis Y { get; }
        CLDMultiMotionAxis Z { get; }

        CLDMultiMotionAxis A { get; }
        CLDMultiMotionAxis B { get; }
        CLDMultiMotionAxis C { get; }

        CLDMultiMotionAxis C1 { get; }
        CLDMultiMotionAxis C2 { get; }

        CLDMultiMotionAxis A1 { get; }
        CLDMultiMotionAxis A2 { get; }
        CLDMultiMotionAxis A3 { get; }
        CLDMultiMotionAxis A4 { get; }
        CLDMultiMotionAxis A5 { get; }
        CLDMultiMotionAxis A6 { get; }

        CLDMultiMotionAxis E1 { get; }
        CLDMultiMotionAxis E2 { get; }
        CLDMultiMotionAxis E3 { get; }
    }



    public interface ICLDMultiMotionCommand : ICLDCommand, INamedProperty, ICLDMotionCommand
    {
        TInpRotation EN { get; }
        BitArray MSFlags { get; }
        Double Time { get; }
        Int32 AxesCount { get; }
        ICLDMultiMotionAxesIndexer Axis { get; }
        IEnumerable Axes { get; }
        Boolean HasAxis(String ID);
    }

    /// <summary>
    /// An origin command is also a multi-motion command, so it carries axis positions as well as
    /// coordinate-system data.
    /// </summary>
    public interface ICLDOriginCommand : ICLDCommand, INamedProperty, ICLDMultiMotionCommand
    {
        CLDOriginType OriginType { get; }
        Boolean IsWorkpieceCS { get; }
        Boolean IsLocalCS { get; }
        Boolean IsOn { get; }
        Boolean IsOff { get; }
        double CSNumber { get; }
        TInpLocation MCS { get; }
        TInpLocation WCS { get; }
        TInpQuaternion QMCS { get; }
        TInpQuaternion QWCS { get; }
        TInpComplexRotationConvention Convention { get; }
        Boolean IsSpatial { get; }
        CLDOriginPositionMode PositioningMode { get; }

    }

    public interface ICLDPPFunCommand : ICLDCommand, INamedProperty
    {
        Int32 SubCode { get; }
        IPPFunTechInfo TechInfo { get; }
    }

    public interface ICLDPartNoCommand : ICLDCommand, INamedProperty
    {
        String ProjectName { get; }
    }

    public interface ICLDPlaneCommand : ICLDCommand, INamedProperty
    {
        CLDPlaneType Plane { get; }
        Int32 PlaneGCode { get; }
        Int32 PlaneSign { get; }
    }

    public interface ICLDMachiningTool
    {
        String ID { get; }
        String Caption { get; }
        Int32 Number { get; }
        ICLDLoadToolCommand Command { get; }
        ICLDMachiningTool PrevTool { get; }
        ICLDMachiningTool NextTool { get; }
    }

    public interface ICLDSpindleCommand : ICLDCommand, INamedProperty
    {
        String SpindleID { get; }
        CLDSpindleAction Action { get; }
        Boolean IsOn { get; }
        Boolean IsOff { get; }
        Boolean IsOrient { get; }
        CLDSpindleSpeedMode SpeedMode { get; }
        Boolean IsRPM { get; }
        Boolean IsCSS { get; }
        CLDRotationDir RotationDir { get; }
        Boolean IsClockwiseDir { get; }
        double RPMValue { get; }
        double CSSValue { get; }
        Int32 GearRange { get; }
    }

    public interface ICLDStructureCommand : ICLDCommand, INamedProperty
    {
        String NodeType { get; }
        String Comment { get; }
        Boolean IsOpen { get; }
        Boolean IsClose { get; }
    }

    /// <summary>
    /// Translate takes an optional flag; the overload without it leaves the choice of whether to
    /// mark the sub as translated to the implementation.
    /// </summary>
    public interface ICLDSub
    {
        ICLDFile CLDFile { get; }
        String Name { get; set; }
        Int32 SubCode { get; }
        Int32 Tag { get; set; }
        Object Data { get; set; }
        String StartCaption { get; set; }
        String EndCaption { get; set; }
        INCLabel StartLabel { get; set; }
        INCLabel EndLabel { get; set; }
        Boolean Translated { get; }
        void Translate();
        void Translate(Boolean markTranslated);
    }

    /// <summary>
    /// The indexer takes a sub code, not a list position; use GetSubByIndex for positions from 0 to
    /// SubCount - 1.
    /// </summary>
    public interface ICLDSubList
    {
        Int32 SubCount { get; }
        ICLDSub GetSubByIndex(Int32 index);
        ICLDSub GetSubByCLDFileIndex(Int32 cldFileIndex);
        ICLDSub this[Int32 cldSubCode] { get; }
        void Translate();
        void Translate(Int32 cldSubCode);
        void Translate(Int32 cldSubCode, Boolean markTranslated);
    }


    public interface ICLDSyncAxesCommand : ICLDCommand, INamedProperty
    {
        bool IsOn { get; }
        bool IsOff { get; }
        string FirstAxisID { get; }
        string SecondAxisID { get; }
    }

    public interface ICLDSyncWaitCommand : ICLDCommand, INamedProperty
    {
        Int32 PointIndex { get; }
        String PointID { get; }
    }

    public interface ICLDTLContactCommand : ICLDCommand, INamedProperty
    {
        Boolean IsOn { get; }
        Boolean IsOff { get; }
        TInp3DPoint ContactNormal { get; }
    }

    public interface ICLDTakeoverCommand : ICLDCommand, INamedProperty
    {
        String TargetConnectorID { get; }
    }

    public interface ICLDTechOperation
    {
        String Comment { get; }
        String TypeName { get; }
        INamedProperty Props { get; }
        ICLDFile CLDFile { get; }
        Boolean Enabled { get; }
        String WorkpieceConnectorID { get; }
        Int32 ToolConnectorIndex { get; }
        String ToolRevolverID { get; }
        ICLDMachiningTool Tool { get; }
        ICLDPPFunCommand PPFunCommand { get; }
        ICLDSpindleCommand SpindleCommand { get; }
        ICLDOriginCommand WorkpieceCSCommand { get; }
        ICLDOriginCommand LocalCSCommand { get; }
        ICLDPlaneCommand PlaneCommand { get; }
        ICLDTechOperation NextOp { get; }
        ICLDTechOperation PrevOp { get; }
    }

    /// <summary>
    /// The indexer takes a position in the list, while GetOperationByFileIndex looks an operation
    /// up by its file index.
    /// </summary>
    public interface ICLDTechOperationList
    {
        Int32 Count { get; }
        ICLDTechOperation this[Int32 index] { get; }
        ICLDTechOperation GetOperationByFileIndex(Int32 cldFileIndex);
    }

    /// <summary>
    /// Translation can be stopped with BreakTranslation; IsBreakedTranslation reports whether that
    /// happened.
    /// </summary>
    public interface ICLDTranslator
    {
        ICLDProject CurrentProject { get; }
        ICLDTechOperation CurrentOperation { get; }

        //Doc: Файл, который транслируется в данный момент
        ICLDFile CurrentFile { get; }

        //Doc: Команда, которая транслируется в данный момент
        ICLDCommand CurrentCmd { get; }

        void TranslateCLDFile(Int32 FileIndex);
        Boolean IsBreakedTranslation { get; }
        void BreakTranslation();
        Int32 FlagIn();
        Int32 Cross();
        /// <summary>
        /// The flag selects what is returned once the last tool has been reached.
        /// </summary>
        Int32 NextToolNum(Boolean getFirstToolAtFinish);
        Int32 ToolChange();
    }

    public interface ICLDProject : INamedProperty
    {
        ICLDFileList CLDFiles { get; }
        String ProjectName { get; }
        String FilePath { get; }
        ICLDTechOperationList Operations { get; }
        ICLDSubList CLDSub { get; }
        ICLDMachineInfo Machine { get; }
        /// <summary>
        /// The search begins at the given file and command indexes rather than at the start of the
        /// project.
        /// </summary>
        ICLDCommand FindCommand(CLDCmdType commandType, Int32 startFile, Int32 startCommand);
    }

    public interface ICLDSelWorkpieceCommand : ICLDCommand, INamedProperty
    {
        String ConnectorID { get; }
    }

    public interface ICLDSinglePassThreadCommand : ICLDCommand, INamedProperty
    {
        CLDThreadOrient Orientation { get; }
        Boolean IsODThread { get; }
        Boolean IsIDThread { get; }
        Boolean IsFaceThread { get; }
        CLDThreadUnits Units { get; }
        Boolean StepIsDistance { get; }
        Boolean StepIsTPU { get; }
        double Step { get; }
        double StartAngle { get; }
    }

    public interface ICLDPowerCommand : ICLDCommand, INamedProperty
    {
        Int32 ID { get; }
        Double Value { get; }
    }

    public interface ICLDPrintCommand : ICLDCommand, INamedProperty
    {
        String Text { get; }
    }

    public interface IPPFunTechInfo
    {
        Boolean Enabled { get; }
        IPPFunTechInfoSetupStage SetupStage { get; }
        IPPFunTechInfoTool Tool { get; }
        IPPFunTechInfoWorkpiece Workpiece { get; }
        IPPFunTechInfoPart Part { get; }
    }

    public interface IPPFunTechInfoPart
    {
        Int32 Index { get; }
        Int32 Number { get; }
        String Name { get; }
    }

    public interface IPPFunTechInfoTool
    {
        Int32 Number { get; }
        Int32 ConnectorIndex { get; }
        String RevolverID { get; }
    }

    public interface IPPFunTechInfoWorkpiece
    {
        String ConnectorID { get; }
    }

    public interface IPPFunTechInfoSetupStage
    {
        Int32 Index { get; }
        String Name { get; }
    }

    //Doc: Сообщение в лог Template Maintainer-у PP
    public enum LogMessageType
    {
        Info = 0,
        Warning = 1,
        Error = 2,
    };

    public interface IPostprocessingLogReceiver
    {
        void AddMessage(LogMessageType messageType, String msg);

        MsgClickedBtn MessageBox(String message, String caption, MsgType messageType, MsgBtnSet buttons, MsgDefBtn defaultButton);
    }

    /// <summary>
    /// This delegate is internal, so only code inside this assembly can supply or call it.
    /// </summary>
    internal delegate void WriteToNCFileStreamProc(Int64 Position, Int32 count);

    /// <summary>
    /// AddExternalFile and AddExternalBinaryFile return an Int32 id; that id is what
    /// SetNCFileOutputName and SetNCFileDescription expect.
    /// </summary>
    public interface INCStorageManager
    {
        IBinaryNCStorage CreateNewBinaryStorage();
        ITextNCStorage CreateNewTextStorage();
        Int32 AddExternalFile(String outputFileName);
        Int32 AddExternalBinaryFile(String outputFileName, String fileDescription);
        void SetNCFileOutputName(Int32 id, String outputFileName);
        void SetNCFileDescription(Int32 id, String fileDescription);
        String MakeUniqueFileName();
    }

    /// <summary>
    /// Each overload taking an INCLabel ties the written text to that label; the overloads without
    /// one do not.
    /// </summary>
    public interface INCBlockOwner
    {
        void Write(String s);
        void Write(String s, INCLabel label);
        void WriteLine(String s);
        void WriteLine(String s, INCLabel label);
    }

    /// <summary>
    /// The string is passed by ref, so the filter can replace the text before it is written to the
    /// given file at the given label.
    /// </summary>
    public interface INCFileOwner
    {
        void FilterString(ref String s, TNCFile ncFile, INCLabel label);
    }


    /// <summary>
    /// Members carry implicit values 0 to 5 in declaration order, as the trailing notes show, so
    /// inserting a member in the middle renumbers every member after it.
    /// </summary>
    public enum MsgBtnSet
    {
        Ok              //0x00: One button: Ok           
        , OkCancel        //0x01: Two buttons: Ok Cancel   
        , AbortRetryIgnore//0x02: Three buttons: Abort Retry Ignore
        , YesNoCancel     //0x03: Three buttons: Yes No Cancel
        , YesNo           //0x04: Two buttons: Yes No
        , RetryCancel     //0x05: Two buttons: Retry Cancel
    };

    /// <summary>
    /// Values cover buttons no MsgBtnSet member offers, such as Close, Help or YesToAll, so callers
    /// of MessageBox should treat any unexpected value, including Unknown, as a result to handle.
    /// </summary>
    public enum MsgClickedBtn
    {
        Unknown = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
        Close = 8,
        Help = 9,
        TryAgain = 10,
        Continue = 11,
        All = 12,
        NoToAll = 13,
        YesToAll = 14
    }

    /// <summary>
    /// Values are spaced 0x100 apart and Button1 is zero, so the default button can be OR-ed into a
    /// MsgType value without touching its bits; 0x30 | 0x100 gives 0x130.
    /// </summary>
    public enum MsgDefBtn
    {
        // Default button        
        Button1 = 0x00,   //Первая кнопка всегда является кнопкой по умолчанию ==0x00;
        Button2 = 0x100,  //==0x100;
        Button3 = 0x200,  //==0x200;
        Button4 = 0x300  //==0x300;
    };

    /// <summary>
    /// Values are multiples of 0x10 below 0x100, so they never overlap a MsgDefBtn value when the
    /// two are combined.
    /// </summary>
    public enum MsgType
    {
        Error = 0x10,   //Error messagebox;
        Question = 0x20,
        Warning = 0x30,   //Dialog warning box message form your application.
        Info = 0x40   //Informations  messagebox;
    };

    /// <summary>
    /// OneOnly is a third mode beside Yes and No, so a bool cannot be cast to this type without
    /// losing it.
    /// </summary>
    public enum TrailingZeroesMode { No = 0, Yes = 1, OneOnly = 2 }

    /// <summary>
    /// Minus and PlusAndMinus differ only for positive values; neither affects how a negative value
    /// is written.
    /// </summary>
    public enum NCWordSign
    {
        No = 0,
        Minus = 1,
        PlusAndMinus = 2
    }
    public enum NCWordDecPoint
    {
        No = 0,
        Yes = 1,
        Always = 2
    }
    public enum NCWordTextCase
    {
        Original = 0,
        Lower = 1,
        Upper = 2
    }
    //Состояние флага CLD-параметра
    public enum NCWordState
    {
        Unchanged, //Присутствующее в логе значение параметра НЕ было изменено
        Changed,   //Присутствующее в логе значение параметра было изменено
        Disabled   //В логе значение параметра НЕ определено
    }

    /// <summary>
    /// Members have implicit values in declaration order, so reordering or inserting one changes
    /// the stored number of every member after it.
    /// </summary>
    public enum TInpRotationConvention
    {
        XYZ,				//Triples of Euler angles by axes ZYX (first Z than Y than X)	Триплет углов Эйлера по осям ZYX (сначала Z—затем Y—затем X)
        XZY,				//Триплет углов Эйлера по осям ZYX (сначала Z—затем Y—затем X)
        YXZ,				//Триплет углов Эйлера по осям ZXY (сначала Z—затем X—затем Y)
        YZX,				//Триплет углов Эйлера по осям XYZ (сначала X—затем Y—затем Z)
        ZXY,				//Триплет углов Эйлера по осям XZY (сначала X—затем Z—затем Y)
        ZYX,				//Триплет углов Эйлера по осям YZX (сначала Y—затем Z—затем X)
        XYX,				//Euler's triple of angles on the X-Y-X axis (first X than Y then X)
        XZX,				//Euler's triple of angles on the X-Z-X axis (first X then Z then X)
        YXY,				//Euler's triple of angles on the Y-X-Y axis (first Y then X then Y)
        YZY,				//Euler's triple of angles on the Y-Z-Y axis (first Y then Z then Y)
        ZXZ,				//Euler angle triple along the Z-X-Z axis (first Z then first X then first Z)
        ZYZ,				//Euler's triple of angles on the Z-Y-Z axis (first Z than Y than Z)

        AxisAngle,

        //Утлы поворотов BEMA
        AB,					// AB\BC notation (BEMA) see Table 8
        AC,
        BA,
        BC,
        QuaternionXYZW,
        NormalVector
    }

    public interface ICodeParametersOfCLDCommand
    {
        Int32 ParamCount { get; }
        CodeParamType ParamType(Int32 paramIndex);
        Int32 Code(Int32 paramIndex);
        Int32 IndexOfCode(Int32 paramCode);
        Int32 AsInteger(Int32 paramIndex);
        double AsFloat(Int32 paramIndex);
        Boolean AsBoolean(Int32 paramIndex);
        String AsString(Int32 paramIndex);
        ICodeParametersOfCLDCommandFloatIndexer Flt { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int { get; }
        ICodeParametersOfCLDCommandBooleanIndexer Bol { get; }
        ICodeParametersOfCLDCommandStringIndexer Str { get; }
    }

    public interface ICodeParametersOfCLDCommandBooleanIndexer
    {
        Boolean this[Int32 paramCode] { get; }
    }

    public interface ICodeParametersOfCLDCommandFloatIndexer
    {
        double this[Int32 paramCode] { get; }
    }
    public interface ICodeParametersOfCLDCommandIntegerIndexer
    {
        Int32 this[Int32 paramCode] { get; }
    }
    //Доступ к устанавливаемым параметрам машины как к Code-параметрам CLD-команд
    public interface ICodeParametersOfCLDCommandStringIndexer
    {
        String this[Int32 paramCode] { get; }
    }

    public interface ICLDMachineAxesIndexer : IEnumerable
    {
        ICLDMachineAxisInfo this[Int32 index] { get; }
        ICLDMachineAxisInfo this[String axisID] { get; }
    }


#if false // second copies: the ones built are in CLDTypes.cs
    public interface IIntegerNamedPropertyIndexer
    {
        Int32 this[string PName] { set; get; }
    }

    public interface IFloatNamedPropertyIndexer
    {
        double this[string PName] { set; get; }
    }
#endif

    public interface INamedPropertyIndexer
    {
        INamedProperty this[string PName] { get; }
    }

#if false // second copy: the one built is in CLDTypes.cs
    public interface IStringNamedPropertyIndexer
    {
        string this[string PName] { set; get; }
    }
#endif

    public interface IToolGeometry
    {
        Double D { get; }
        Double R { get; }
        Double Rc { get; }
        Double L { get; }
        Double P { get; }
        Double A { get; }
        Double H { get; }
    }

    public enum NCLabelSnapMode
    {
        Left = 0, Right = 1
    }

#if false // second copy of NamedParamType: the one built is in CLDTypes.cs (PostSettingsProperty uses its ptFloat)
    /// <summary>
    /// Numbering starts at 1, so a default-initialized NamedParamType of 0 matches no member.
    /// </summary>
    public enum NamedParamType
    {
        ptBoolean = 1,
        ptInteger = 2,
        ptDouble = 3,
        ptString = 4,
        ptEnumerated = 5,
        ptComplexType = 6,
        ptArray = 7
    }
#endif

    public enum TNCStorageType
    {
        Binary = 0,
        Text = 1,

    }

    /// <summary>
    /// AddXxxProp overloads taking a params array or an InputBoxEnumValuesFormer restrict the value
    /// to a list of choices; the Editable variants take the same lists but let the user type a
    /// value outside them.
    /// </summary>
    public interface IInputBox
    {
        void Show();

        String WindowCaption { set; get; }
        /// <summary>
        /// When true, the box is not shown if the postprocessor is started in a non-user startup
        /// mode.
        /// </summary>
        Boolean DoNotShowInNonUserStartupMode { get; set; }

        /// <summary>
        /// Each StartGroup call needs a matching CloseGroup; properties added in between belong to
        /// that group.
        /// </summary>
        IInputBoxProperty StartGroup(String caption);
        void CloseGroup();

        IInputBoxProperty AddStringProp(String caption, String value, InputBoxValueSetter<String> valueSetter);
        IInputBoxProperty AddStringProp(String caption, String value, InputBoxValueSetter<String> valueSetter, params String[] possibleValues);
        IInputBoxProperty AddStringProp(String caption, String value, InputBoxValueSetter<String> valueSetter, InputBoxEnumValuesFormer<String> enumValuesFormer);

        IInputBoxProperty AddStringEditableProp(String caption, String value, InputBoxValueSetter<String> valueSetter, params String[] possibleValues);
        IInputBoxProperty AddStringEditableProp(String caption, String value, InputBoxValueSetter<String> valueSetter, InputBoxEnumValuesFormer<String> enumValuesFormer);

        IInputBoxProperty AddDoubleProp(String caption, double value, InputBoxValueSetter<double> valueSetter);
        IInputBoxProperty AddDoubleProp(String caption, double value, InputBoxValueSetter<double> valueSetter, params double[] possibleValues);
        IInputBoxProperty AddDoubleProp(String caption, double value, InputBoxValueSetter<double> valueSetter, InputBoxEnumValuesFormer<double> enumValuesFormer);

        IInputBoxProperty AddDoubleEditableProp(String caption, double value, InputBoxValueSetter<double> valueSetter,
            params double[] possibleValues);
        IInputBoxProperty AddDoubleEditableProp(String caption, double value, InputBoxValueSetter<double> valueSetter, InputBoxEnumValuesFormer<double> enumValuesFormer);

        IInputBoxProperty AddIntegerProp(String caption, Int32 value, InputBoxValueSetter<Int32> valueSetter);
        IInputBoxProperty AddIntegerProp(String caption, Int32 value, InputBoxValueSetter<Int32> valueSetter, params Int32[] possibleValues);
        IInputBoxProperty AddIntegerProp(String caption, Int32 value, InputBoxValueSetter<Int32> valueSetter, InputBoxEnumValuesFormer<Int32> enumValuesFormer);

        IInputBoxProperty AddIntegerEditableProp(String caption, Int32 value, InputBoxValueSetter<Int32> valueSetter, params Int32[] possibleValues);
        IInputBoxProperty AddIntegerEditableProp(String caption, Int32 value, InputBoxValueSetter<Int32> valueSetter, InputBoxEnumValuesFormer<Int32> enumValuesFormer);

        IInputBoxProperty AddBooleanProp(String caption, Boolean value, InputBoxValueSetter<Boolean> valueSetter);
        IInputBoxProperty AddBooleanProp(String caption, Boolean value, InputBoxValueSetter<Boolean> valueSetter, params Boolean[] possibleValues);
        IInputBoxProperty AddBooleanProp(String caption, Boolean value, InputBoxValueSetter<Boolean> valueSetter, InputBoxEnumValuesFormer<Boolean> enumValuesFormer);

        IInputBoxProperty AddFilePathProp(String caption, String value, InputBoxValueSetter<String> valueSetter);
        IInputBoxProperty AddFilePathProp(String caption, String value, InputBoxValueSetter<String> valueSetter, String filesFilter);
        IInputBoxProperty AddFolderPathProp(String caption, String value, InputBoxValueSetter<String> valueSetter);
    }

    /// <summary>
    /// Called with the value the user chose; the plain value argument to AddXxxProp only sets what
    /// is shown at first.
    /// </summary>
    public delegate void InputBoxValueSetter<T>(T value);
    /// <summary>
    /// Fills the list of choices through AddValue, pairing each value with the caption shown for
    /// it.
    /// </summary>
    public delegate void InputBoxEnumValuesFormer<T>(IInputBoxEnumValuesList<T> list);

    public interface IInputBoxProperty
    {
        String Caption { set; get; }
    }

    public interface IInputBoxEnumValuesList<T>
    {
        void AddValue(T value, String caption);
    }

    public interface IInputBoxFactory
    {
        IInputBox CreateInputBox();
    }
}
