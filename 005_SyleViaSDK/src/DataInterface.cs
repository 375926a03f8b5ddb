namespace SyleVia.SDK
{
#if false // second copy of ICLDCommand: the one built is in CLDTypes.cs (016 implements it)
    /// <summary>
    /// Most members come in nine numbered copies; Flt, StrParam and the IntN indexers reach the
    /// same parameters by code instead.
    /// </summary>
    public interface ICLDCommand
    {
        INamedProperty Props { get; }
        ICLDFile CLDFile { get; }
        int CodeCount { get; }
        int Code(int codeIndex);
        /// <summary>
        /// This overload returns every code at once as a BitArray; Code(int) reads one at a time,
        /// with codeIndex below CodeCount.
        /// </summary>
        System.Collections.BitArray Code();

        /// <summary>
        /// The valueType argument selects which form of the parameter is returned.
        /// </summary>
        int Param1(int valueType);
        int Param2(int valueType);
        int Param3(int valueType);
        int Param4(int valueType);
        int Param5(int valueType);
        int Param6(int valueType);
        int Param7(int valueType);
        int Param8(int valueType);
        int Param9(int valueType);
        int DecBase { get; }

        string CmdName { get; }
        CLDCmdType InternCmdType { get; }
        string ASCIICode { get; }

        NCWordSign Param1Sign { get; }
        NCWordSign Param2Sign { get; }
        NCWordSign Param3Sign { get; }
        NCWordSign Param4Sign { get; }
        NCWordSign Param5Sign { get; }
        NCWordSign Param6Sign { get; }
        NCWordSign Param7Sign { get; }
        NCWordSign Param8Sign { get; }
        NCWordSign Param9Sign { get; }

        NCWordDecPoint Param1DecPoint { get; }
        NCWordDecPoint Param2DecPoint { get; }
        NCWordDecPoint Param3DecPoint { get; }
        NCWordDecPoint Param4DecPoint { get; }
        NCWordDecPoint Param5DecPoint { get; }
        NCWordDecPoint Param6DecPoint { get; }
        NCWordDecPoint Param7DecPoint { get; }
        NCWordDecPoint Param8DecPoint { get; }
        NCWordDecPoint Param9DecPoint { get; }

        NCWordTextCase Param1TextCase { get; }
        NCWordTextCase Param2TextCase { get; }
        NCWordTextCase Param3TextCase { get; }
        NCWordTextCase Param4TextCase { get; }
        NCWordTextCase Param5TextCase { get; }
        NCWordTextCase Param6TextCase { get; }
        NCWordTextCase Param7TextCase { get; }
        NCWordTextCase Param8TextCase { get; }
        NCWordTextCase Param9TextCase { get; }

        string StrParam1 { get; }
        string StrParam2 { get; }
        string StrParam3 { get; }
        string StrParam4 { get; }
        string StrParam5 { get; }
        string StrParam6 { get; }
        string StrParam7 { get; }
        string StrParam8 { get; }
        string StrParam9 { get; }
        ICodeParametersOfCLDCommandStringIndexer StrParam { get; }

        double Flt1 { get; }
        double Flt2 { get; }
        double Flt3 { get; }
        double Flt4 { get; }
        double Flt5 { get; }
        double Flt6 { get; }
        double Flt7 { get; }
        double Flt8 { get; }
        double Flt9 { get; }
        /// <summary>
        /// These convert a parameter given by its number, so a caller need not know whether it is
        /// stored as an integer or a float.
        /// </summary>
        int ParamToInteger(int paramNumber);
        double ParamToFloat(int paramNumber);
        ICodeParametersOfCLDCommandFloatIndexer Flt { get; }

        /// <summary>
        /// A single flag, whereas Int1 to Int9 are indexers that read integer values by parameter
        /// code.
        /// </summary>
        bool Int { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int1 { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int2 { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int3 { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int4 { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int5 { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int6 { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int7 { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int8 { get; }
        ICodeParametersOfCLDCommandIntegerIndexer Int9 { get; }

        ICodeParametersOfCLDCommandBooleanIndexer Bol { get; }

    }
#endif

#if false // second copies: the ones built are in CLDTypes.cs
    public interface IArrayNamedPropertyIndexer
    {
        INamedProperty this [string PName] { get; }
    }

    public interface IBooleanNamedPropertyIndexer
    {
        bool this [string PName] { set; get; }
    }
#endif

    /// <summary>
    /// Overloads differ only in the extra setting, so digits, sign and trailing zeros cannot all be
    /// set in one call.
    /// </summary>
    public interface ICLDUtils
    {
        string FormatNCWord(int value);
        string FormatNCWord(double value);
        string FormatNCWord(int value, int valueDigits);
        string FormatNCWord(double value, int valueDigits);
        string FormatNCWord(int value, bool valueSignRequired);
        string FormatNCWord(double value, bool valueSignRequired);
        string FormatNCWord(int value, TrailingZeroesMode trailingZeroesMode);
        string FormatNCWord(double value, TrailingZeroesMode trailingZeroesMode);
        string MachinePointCaption(double P);
    }

#if false // second copy of ICLDMachineAxisInfo: the one built is in CLDMachineInfo.cs (016 implements it)
    /// <summary>
    /// UseShifts and UseSkew govern whether Shifts and the skew values apply; when false those
    /// values should not be used.
    /// </summary>
    public interface ICLDMachineAxisInfo
    {
        ICLDRegularAxes RegularAxes { get; }
        ICLDMachineAxesIndexer SyncAxes { get; }
        string ID { get; }
        int Number { get; }
        string BasePoint { get; }
        TInp3DPoint Epsilons { get; }
        TInp3DPoint Shifts { get; }
        bool UseShifts { get; }
        TInp3DPoint SkewAngles { get; }
        double SkewZ { get; }
        bool UseSkew { get; }
    }
#endif

    public interface ICLDTransformation
    {
        string ID { get; }
        string Caption { get; }
        string Type { get; }
    }

    /// <summary>
    /// Transformations can be found by position or by ID.
    /// </summary>
    public interface ICLDTransformationList
    {
        int Count { get; }
        ICLDTransformation this [int index] { get; }
        ICLDTransformation this [string transformationID] { get; }
    }

    public interface ICLDCSEntity
    {
        string ID { get; }
        string Caption { get; }
        ICLDTransformationList Transformations { get; }
    }


    /// <summary>
    /// MCS holds the machine coordinate system; Entities lists the machine elements.
    /// </summary>
    public interface ICLDMachine
    {
        ICLDComplexCS MCS { get; }
        ICLDCSEntityList Entities { get; }
    }

    /// <summary>
    /// An entry may be a machine-axes, regular-axes or coordinate-system entity, so check its type
    /// before using the extra members.
    /// </summary>
    public interface ICLDCSEntityList
    {
        int Count { get; }
        ICLDCSEntity this [int Index] { get; }
    }

    public interface ICLDCSEntityMachineAxes : ICLDCSEntity
    {
        ICLDMachineAxesIndexer Indexer { get; }
    }

    public interface ICLDCSEntityRegularAxes : ICLDCSEntity
    {
        ICLDRegularAxes RegularAxes { get; }
    }

    public interface ICLDCSEntityCS : ICLDCSEntity
    {
        ICLDComplexCS CS { get; }
    }

    /// <summary>
    /// Regular axes of a machine entity; no member of it is called yet.
    /// </summary>
    public interface ICLDRegularAxes
    {
    }

    /// <summary>
    /// A complex coordinate system of the machine; no member of it is called yet.
    /// </summary>
    public interface ICLDComplexCS
    {
    }

}
