/*
 * Loads postprocessor assemblies and reads the settings XML embedded in them. CreatePost picks a
 * class name by scanning the file's raw bytes. It loads the assembly from a plain path or from a
 * container's bytes, creates an instance of that class and applies settings parsed from the first
 * resource ending in ".Settings.xml". GetPostSettingsString reads the same resource through a
 * separate load context that only a weak reference tracks, forcing collections until that context
 * is gone. It copies the resource bytes into a fixed buffer, and the check helpers build on that
 * path.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using SyleVia.SDK;

namespace SyleVia.App;

public static class PostLoader
{
	/// <summary>
	/// Returns null for an empty string or when Parse reports failure, so CreatePost keeps the
	/// instance's existing settings.
	/// </summary>
	private static PostprocessorSettings? ParsePostSettings(string Settings)
	{
		if (!string.IsNullOrEmpty(Settings))
		{
			var settings = new PostprocessorSettings();
			if (settings.Parse(Settings)) return settings;
		}

		return null;
	}

	/// <summary>
	/// Container paths are loaded from their bytes with Assembly.Load and other paths with
	/// Assembly.LoadFrom; any exception is logged and turns into null.
	/// </summary>
	private static Assembly? LoadAssemblyFromFile(string fileName)
	{
		try
		{
			Assembly? assembly = null;
			if (string.IsNullOrEmpty(fileName)) return assembly;
			if (TFileContainerExplorer.IsContainerPath(fileName))
				assembly = Assembly.Load(TFileContainerExplorer.LoadFileBytes(fileName));
			else
				assembly = Assembly.LoadFrom(fileName);

			return assembly;
		}
		catch (Exception e)
		{
			InpLog.Error(e.Message);
			return null;
		}
	}

	/// <summary>
	/// Compares chars byte by byte at each start offset, breaking on the first mismatch, and
	/// returns the offset once the last byte has matched; returns -1 when no offset matches.
	/// </summary>
	private static int IndexOfChars(byte[] bytes, byte[] chars)
	{
		for (var i = 0; i < bytes.Length - chars.Length; i++)
			for (var j = 0; j < chars.Length; j++)
			{
				if (bytes[i + j] != chars[j]) break;
				if (j == chars.Length - 1) return i;
			}

		return -1;
	}

	/// <summary>
	/// The class name depends only on whether either of two fixed byte sequences occurs in the
	/// file. The first sequence wins if both occur, and the default name is returned when neither
	/// does. A read failure is logged and yields an empty string, which CreatePost treats as
	/// failure.
	/// </summary>
	public static string GetPostClassName(string PostFileName)
	{
		try
		{
			byte[] assemblyFileBytes;
			if (TFileContainerExplorer.IsContainerPath(PostFileName))
				assemblyFileBytes = TFileContainerExplorer.LoadFileBytes(PostFileName);
			else
				assemblyFileBytes = File.ReadAllBytes(PostFileName);
			var bytes1 = new byte[]
				{ 83, 112, 114, 117, 116, 84, 101, 99, 104, 110, 111, 108, 111, 103, 121, 46, 83, 67, 80, 111, 115, 116, 112, 114, 111, 99, 101, 115, 115, 111, 114 };
			var bytes2 = new byte[]
				{ 83, 112, 114, 117, 116, 67, 65, 77, 84, 101, 99, 104, 46, 83, 67, 80, 111, 115, 116, 112, 114, 111, 99, 101, 115, 115, 111, 114 };
			if (IndexOfChars(assemblyFileBytes, bytes1) >= 0)
				return "PritaRex.SCPostprocessor.Postprocessor";
			if (IndexOfChars(assemblyFileBytes, bytes2) >= 0)
				return "RenraRel.SCPostprocessor.Postprocessor";
			return "SyleVia.Post.Postprocessor";
		}
		catch (Exception e)
		{
			InpLog.Error(e.Message);
		}

		return "";
	}

	public static TPostprocessor? CreatePost(string PostFileName)
	{
		var postClassName = GetPostClassName(PostFileName);
		if (string.IsNullOrEmpty(postClassName))
		{
			InpLog.Error("Cannot define postprocessor class name");
			return null;
		}

		var assembly = LoadAssemblyFromFile(PostFileName);
		if (assembly != null)
		{
			// CreateInstance returns null when the assembly has no type of that name.
			var obj = assembly.CreateInstance(postClassName);
			if (obj != null)
			{
				if (obj is TPostprocessor post)
				{
					// Settings here come from the already loaded assembly rather than through the
					// separate context used by GetPostSettingsString, and they are assigned only
					// when parsing succeeds.
					if (GetPostSettingsStringRes(assembly, out var SettingsStr))
					{
						var settings = ParsePostSettings(SettingsStr);
						if (settings != null) post.Settings = settings;
					}

					return post;
				}

				Log.Error("Cannot cast postprocessor type: " + PostFileName + ", " + postClassName);
			}
			else
			{
				Log.Error("Cannot create postprocessor instance: SyleVia.Post.Postprocessor, " + PostFileName + ", " + postClassName);
			}
		}
		else
		{
			Log.Error("Cannot load postprocessor assemply: " + PostFileName);
		}

		return null;
	}

	public static PostprocessorSettings? GetPostSettings(string PostFileName)
	{
		if (GetPostSettingsString(PostFileName, out var settings)) return ParsePostSettings(settings);
		return null;
	}

	public static bool GetPostSettingsString(string PostFileName, out string settingsStr)
	{
		InpLog.Info("Start of GetPostSettingsString(\"" + PostFileName + "\")");
		var result = false;
		settingsStr = "";

		// Container paths pass this check without inspection, so they go straight on to loading.
		if (!CheckFileIsAssembly(PostFileName))
			return result;
		// The resource is copied into this fixed 512000-byte buffer, and ret is the copied length:
		// zero means no resource, no stream or an empty one.
		var data = new byte[512000];
		var ret = ExecuteAndUnload(PostFileName, data, out var alcWeakRef);

		// Runs up to ten collection and finalizer passes, stopping early as soon as the load
		// context behind the weak reference has been collected.
		for (var i = 0; alcWeakRef.IsAlive && i < 10; i++)
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		if (ret > 0)
		{
			InpLog.Info($"GetPostSettingsString: UTF8 encoding of settings file of size {ret}");
			// Unlike GetPostSettingsStringRes, this does not strip a leading UTF-8 byte order
			// mark, so one would stay in the string as U+FEFF.
			settingsStr = Encoding.UTF8.GetString(data, 0, ret);
			result = true;
		}

		alcWeakRef = null;
		InpLog.Info($"GetPostSettingsString({PostFileName}) = result({result}), settings: {settingsStr}");
		return result;
	}

	/// <summary>
	/// GetAssemblyName reads only metadata and throws for a missing file, a non-assembly image or a
	/// load failure. Those three cases are logged and return false, while other exception types
	/// propagate to the caller.
	/// </summary>
	public static bool CheckFileIsAssembly(string dllPath)
	{
		var result = false;
		try
		{
			if (!TFileContainerExplorer.IsContainerPath(dllPath))
			{
				_ = AssemblyName.GetAssemblyName(dllPath);
			}

			result = true;
		}
		catch (FileNotFoundException ex)
		{
			Log.Exception(ex);
		}
		catch (BadImageFormatException ex)
		{
			Log.Exception(ex);
		}
		catch (FileLoadException ex)
		{
			Log.Exception(ex);
		}

		InpLog.Info($"CheckFileIsAssembly(\"{dllPath}\") = {result}");
		return result;
	}

	/// <summary>
	/// NoInlining keeps the load context and the assembly in this method's own frame. Once it
	/// returns, nothing on the caller's stack holds them, and the weak reference can show whether
	/// they were collected.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static int ExecuteAndUnload(string assemblyPath, byte[] settingsData, out WeakReference alcWeakRef)
	{
		var count = 0;
		var alc = new PostLoadContext(assemblyPath);
		alcWeakRef = new WeakReference(alc);
		var asm = alc.LoadFromFile(assemblyPath);
		if (asm != null)
		{
			InpLog.Info("ExecuteAndUnload: assembly loaded: " + assemblyPath);
			string? settingsResourceName = null;
			// The first resource name ending in ".Settings.xml" is taken; this EndsWith call is
			// case-sensitive.
			var names = asm.GetManifestResourceNames();
			for (var i = 0; i < names.Length; i++)
				if (names[i].EndsWith(".Settings.xml"))
				{
					settingsResourceName = names[i];
					break;
				}

			if (settingsResourceName != null)
			{
				InpLog.Info("ExecuteAndUnload: settings file found is ok: " +
				            settingsResourceName);
				using var strm = asm.GetManifestResourceStream(settingsResourceName);
				if (strm != null)
				{
					// The stream length becomes the returned count, and the using declaration
					// closes the stream when the method exits.
					count = (int)strm.Length;
					strm.Read(settingsData, 0, count);
				}
			}
			else
			{
				InpLog.Info("ExecuteAndUnload: settings file not found");
			}
		}

		return count;
	}

	private static bool GetPostSettingsStringRes(Assembly a, out string SettingsStr)
	{
		var result = false;
		SettingsStr = "";
		if (a != null)
		{
			string? SettingsResName = null;
			var names = a.GetManifestResourceNames();
			for (var i = 0; i < names.Length; i++)
				if (names[i].EndsWith(".Settings.xml"))
				{
					SettingsResName = names[i];
					break;
				}

			if (SettingsResName != null)
			{
				var Str = a.GetManifestResourceStream(SettingsResName);
				if (Str != null)
				{
					var data = new byte[Str.Length];
					Str.Read(data, 0, (int)Str.Length);
					// Example: resource bytes EF BB BF 3C ... are decoded from offset 3, dropping
					// the byte order mark; without those three leading bytes the whole array is
					// decoded.
					if (Str.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
						SettingsStr = Encoding.UTF8.GetString(data, 3, (int)Str.Length - 3);
					else
						SettingsStr = Encoding.UTF8.GetString(data);
					result = true;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// The class name comes from the byte scan whether or not settings are found; only the settings
	/// lookup decides the return value.
	/// </summary>
	public static bool GetPostSettingsStringAndClassName(string PostFileName, out string settingsStr,
		out string PostClassName)
	{
		PostClassName = GetPostClassName(PostFileName);
		var res = GetPostSettingsString(PostFileName, out settingsStr);
		return res;
	}

	public static bool IsCorrectPostprocessorDll(string PostFileName)
	{
		InpLog.Info("Start of IsCorrectPostprocessorDll(\"" + PostFileName + "\")");
		var CurStr = "";
		var Res = GetPostSettingsString(PostFileName, out CurStr);
		// True only when an embedded settings resource exists and decodes to a non-empty string.
		return Res && !string.IsNullOrEmpty(CurStr);
	}
}
