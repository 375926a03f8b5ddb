/*
 * Declares stdcall entry points of a native library loaded by a relative path into a Bin64 folder.
 * The pointer from InitNewInpCLDShell feeds BeginReadCAMProject and FinalizeInpCLDShell, and the
 * pointer BeginReadCAMProject returns feeds EndReadCAMProject.
 */
using System.Runtime.InteropServices;

namespace SyleVia.App;

internal static class CLDImport
{
	[DllImport("..\\Bin64\\cldimport.dll", EntryPoint = "InitNewInpCLDShell", CallingConvention = CallingConvention.StdCall)]
	public static extern IntPtr InitNewInpCLDShell();

	[DllImport("..\\Bin64\\cldimport.dll", EntryPoint = "FinalizeInpCLDShell", CallingConvention = CallingConvention.StdCall)]
	public static extern void FinalizeInpCLDShell(IntPtr ShellPtr);

	/// <summary>
	/// The project file name is marshalled as a BSTR, a length-prefixed wide string.
	/// </summary>
	[DllImport("..\\Bin64\\cldimport.dll", EntryPoint = "BeginReadCAMProject", CallingConvention = CallingConvention.StdCall)]
	public static extern IntPtr BeginReadCAMProject(IntPtr ShellPtr, [MarshalAs(UnmanagedType.BStr)] string ProjectFileName);

	[DllImport("..\\Bin64\\cldimport.dll", EntryPoint = "EndReadCAMProject", CallingConvention = CallingConvention.StdCall)]
	public static extern void EndReadCAMProject(IntPtr ProjectPtr);
}
