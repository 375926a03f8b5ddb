// Stand-in for the STInpCLDataCommands namespace of the CAM system's COM interop type library: the
// project and machine information that the CLData reader hands to SyleVia.App. The CAM system
// itself is a host program and is not rebuilt here.
namespace STInpCLDataCommands
{
	public interface ICAMMachineInfo
	{
		string MachineID { get; }
		string MachineName { get; }
		string Group { get; }
		int AxesCount { get; }
		string get_AxisID(int Index);
		string get_AxisAddress(int Index);
		bool get_AxisIsRotary(int Index);
		bool get_AxisEnabled(int Index);
	}

	public interface ICAMProjectInfo
	{
		string ProjectName { get; }
		ICAMMachineInfo Machine { get; }
	}
}
