// Stand-in for the STInpCLDataInterface namespace of the CAM system's COM interop type library:
// the CLData reader's shell, project, files, node entities and interpreter that SyleVia.App calls,
// and the interfaces that SyleVia.App implements and hands to the reader. The CAM system itself
// (its native cldimport.dll) is a host program and is not rebuilt here. The type library's indexed
// properties (NodeRec[i], Files[i], ...) are declared in their accessor form get_X(i), the one form
// that C# can declare.
using STLoggingInterface;

namespace STInpCLDataInterface
{
	public enum TST_InpCLDFileType
	{
		ifMain,
		ifSub,
		/// <summary>The CLData file of one operation: the program file that is translated.</summary>
		ifCutterFile,
		ciCLDFTExtData,
		inpclFTMachine
	}

	public enum TST_InpCLDParamType
	{
		ciCLDPT_String,
		ciCLDPT_Float,
		ciCLDPT_Integer,
		ciCLDPT_Boolean,
		ciCLDPT_Handle
	}

	/// <summary>The interpolation codes of the CLData interpolation command (its CLD[2]).</summary>
	public enum TST_InpCLDUserInterpolationTypeNC
	{
		itPolar = 9021,
		itCylindric = 9022,
		itXYZAB = 9023
	}

	public struct TProcessToken
	{
		public uint Part0;
		public uint Part1;
		public uint Part2;
		public uint Part3;
		public uint Part4;
		public uint Part5;
	}

	/// <summary>One node of a CLData file.</summary>
	public struct TInpCLDNodeRec
	{
		public uint NodeType;
	}

	/// <summary>A command node: its file, index and entity.</summary>
	public struct TInpCLDCmdPointer
	{
		public IInpCLDFile CLDFile;
		public int NodeIndex;
		public IInpCLDCommandEntity Entity;
	}

	/// <summary>A parameter node: its file, index, virtual index and entity.</summary>
	public struct TInpCLDParamPointer
	{
		public IInpCLDFile CLDFile;
		public int NodeIndex;
		public int VirtualNodeIndex;
		public IInpCLDParameterEntity Entity;
	}

	public interface IStream
	{
	}

	public interface IInpCLDShell
	{
		void SetExternalLogger(IST_Logger Logger);
		string TryUnfoldPath(string Path);
		string TryReducePath(string Path);
		object CreateObject(System.Guid ClassID);
		void SetProcessToken(TProcessToken Token);
		int GetProcessStatus();
		IInpCLDNodeEntity GetEntityOfType(uint NodeType);
		IInpCLDNodeEntity GetEntityOfName(string TypeName);
		void SetCurrentPostprocessor(string PostFileName);
		void BeginGenerateNC();
		void EndGenerateNC();
		void BeginDebugPostprocessors();
		void EndDebugPostprocessors();
		IStream GetContainerFileReadStream(string FileName);
	}

	public interface IInpCLDProject
	{
		IInpCLDShell Shell { get; }
		object ProjectInfo { get; }
		int FileCount { get; }
		IInpCLDFile get_Files(int Index);
		int IndexOfFile(IInpCLDFile File);
	}

	public interface IInpCLDFile
	{
		IInpCLDShell Shell { get; }
		IInpCLDProject Project { get; }
		string Caption { get; }
		string ID { get; }
		TST_InpCLDFileType FileType { get; }
		bool Enabled { get; set; }
		int StartCommandNodeIndex { get; }
		int EndCommandNodeIndex { get; }
		TInpCLDNodeRec get_NodeRec(int Index);
		IInpCLDNodeEntity get_Nodes(int Index);
		IInpCLDNodeEntity get_NodeEntity(int Index);
		/// <summary>The index of the node after the given one on the same level, or -1.</summary>
		int NextIndex(int Index);
	}

	public interface IInpCLDNodeEntity
	{
		uint NodeType { get; }
	}

	public interface IInpCLDCommandEntity : IInpCLDNodeEntity
	{
		string TypeName { get; }
		string GetCaption(IInpCLDFile CLDFile, int NodeIndex);
		void FillCLD(IInpCLDFile CLDFile, int NodeIndex, IInpCLDFloatArrayReceiver CLD);
		void FillCLDArrayNames(IInpCLDArrayNamesReceiver Names);
		TInpCLDParamPointer GetComplexParamsOfCommand(IInpCLDFile CLDFile, int NodeIndex);
	}

	public interface IInpCLDStringCommand
	{
		void FillCLDataString(IInpCLDFile CLDFile, int NodeIndex, ref string CLDataS);
	}

	public interface IInpCLDCommandWithCodeParams
	{
		int CountOfParams(IInpCLDFile CLDFile, int NodeIndex);
		int TypeOfParamByIndex(IInpCLDFile CLDFile, int NodeIndex, int ParamIndex);
		int CodeOfParamByIndex(IInpCLDFile CLDFile, int NodeIndex, int ParamIndex);
		int IndexOfParamByCode(IInpCLDFile CLDFile, int NodeIndex, int ParamCode);
		int ParamValueAsInteger(IInpCLDFile CLDFile, int NodeIndex, int ParamIndex);
		double ParamValueAsDouble(IInpCLDFile CLDFile, int NodeIndex, int ParamIndex);
		bool ParamValueAsBoolean(IInpCLDFile CLDFile, int NodeIndex, int ParamIndex);
		string ParamValueAsString(IInpCLDFile CLDFile, int NodeIndex, int ParamIndex);
	}

	public interface IInpCLDParameterEntity : IInpCLDNodeEntity
	{
		TInpCLDParamPointer FindChild(TInpCLDParamPointer Param, string Name);
		/// <summary>An empty child pointer asks for the first child.</summary>
		TInpCLDParamPointer GetNextChild(TInpCLDParamPointer Param, TInpCLDParamPointer Child);
		TInpCLDParamPointer GetParent(TInpCLDParamPointer Param);
		string GetParameterName(TInpCLDParamPointer Param);
		TST_InpCLDParamType GetSimpleType(TInpCLDParamPointer Param);
		string GetValueAsString(TInpCLDParamPointer Param);
		int GetValueAsInteger(TInpCLDParamPointer Param);
		double GetValueAsDouble(TInpCLDParamPointer Param);
		bool GetValueAsBoolean(TInpCLDParamPointer Param);
	}

	public interface IInpCLDArrayParameterEntity : IInpCLDParameterEntity
	{
		TInpCLDParamPointer GetChildParamByIndex(TInpCLDParamPointer Param, int Index);
		int GetChildParamCount(TInpCLDParamPointer Param);
		string GetCollectionKeyField(TInpCLDParamPointer Param);
		string GetCollectionValueField(TInpCLDParamPointer Param);
	}

	/// <summary>Runs the commands of a project and reports each one to the executor.</summary>
	public interface IInpCLDInterpreter
	{
		int CurFileIndex { get; }
		int CurCmd { get; }
		void LoadProject(IInpCLDProject Project);
		void StartInterpretation(IInpCLDProject Project, IInpExecutor Executor);
		void StopInterpretation();
		void InterpretCmd(int FileIndex, int NodeIndex);
		bool CalcIntersectionMode(out int Value);
		int GetNextToolNum(int Mode);
		int GetToolChangeState();
	}

	// Implemented by SyleVia.App and handed to the reader.

	public interface IInpCLDFloatArrayReceiver
	{
		void SetCount(int ACount);
		void SetValue(int Index, double Value);
	}

	public interface IInpCLDArrayNamesReceiver
	{
		void SetCount(int ACount);
		void SetName(int Index, string Name);
	}

	public interface IInpCLDMultiAxesArray
	{
		int AxesCount { get; }
		string GetAxisID(int Index);
		double GetAxisValue(int Index);
		void BeginInitMultiAxes();
		int AddMultiAxis(string AxisID);
		void EndInitMultiAxes();
		void BeginFillMultiAxesValues();
		void SetMultiAxisValue(int AxisIndex, double AxisValue);
		void EndFillMultiAxesValues();
	}

	public interface IInpPostprocessingLog
	{
		void AddInfo(string msg);
		void AddWarning(string msg);
		void AddError(string msg);
	}

	public interface IInpPostprocessor
	{
		bool DivideCirclesInHalf { get; }
		bool DivideCirclesIntoQuarters { get; }
		double LinearApproxPrec { get; }
		bool LinearApproxPrecSet { get; }
		double MaxCirclesRaius { get; }
		bool SupportCircles { get; }
		bool SupportHelix { get; }
		bool SkipLoadTLIfNoToolChange { get; }
		string TranslateCommentString(string CLDataS);
	}

	/// <summary>The host side of a translation: the interpreter fills its arrays and runs its handlers.</summary>
	public interface IInpExecutor
	{
		IInpCLDFloatArrayReceiver CLDArray { get; }
		IInpCLDMultiAxesArray GMA { get; }
		string CLDataS { get; set; }
		IInpPostprocessingLog PostLog { get; }
		IInpPostprocessor Postprocessor { get; }
		void StartNCSub(int NCSubID);
		void EndNCSub(int NCSubID);
		void RunCommandHandlers(uint CommandType);
	}
}
