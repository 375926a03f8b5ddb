// Stand-in for the STInpCoreUI namespace of the CAM system's COM interop type library: the native
// UI application (InpCoreUI.dll) that shows SyleVia.App's property inspectors. The CAM system
// itself is a host program and is not rebuilt here.
using STCustomPropTypes;

namespace STInpCoreUI
{
	public interface IST_InpCoreUIApplication
	{
		void Run();
		void Terminate();
		void ShowPropInspector(string WinCaption, IST_CustomPropIterator PropIterator);
	}
}
