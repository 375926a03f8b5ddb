/*
 * Adds global registration and process handling to the drawing client. Initialize installs a new
 * instance as VML.GeWatch and Free removes and disposes it. IsRunning, Run and Watch find or start
 * the viewer and send objects to it.
 */
using GeneralUtils.STDefLib;
using Geometry.VecMatrLib;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Geometry.GeWatchDNClient {
	public class STGeWatchClient : STGeWatch, ISTGeWatchClient {
		static public void Initialize() {
			VML.GeWatch = new STGeWatchClient();
		}

		static public void Free() {
			ISTGeWatchClient iface = null;
			// Only an instance of this class is cleared and disposed; any other registered
			// implementation stays in place.
			if (VML.IsGeWatchAssigned(out iface)) {
				STGeWatchClient cliface = iface as STGeWatchClient;
				if (cliface != null) {
					iface = null;
					VML.GeWatch = null;
					cliface.Dispose();
					cliface = null;
				}
			}
		}

		#region ISTGeWatchClient Members

		public bool IsRunning() {
			// Looks for a process by name when the shared-memory request fails or answers false.
			if (IsGeWatchRunning()) return true;

			Process[] Processes = Process.GetProcessesByName("GeWatch");
			return Processes != null && Processes.Length > 0;

		}

		public bool Run(string GeWatchPath) {
			if (!File.Exists(GeWatchPath)) return false;
			return Process.Start(GeWatchPath) != null;
		}

		/// <summary>
		/// Tries the executable next to this assembly, then two relative fallback folders, and
		/// launches the first one that exists.
		/// </summary>
		public bool Run() {
			string MyPath = Path.GetFullPath(Assembly.GetExecutingAssembly().Location);
			string GeWatchPath = Path.GetDirectoryName(MyPath) + "\\GeWatch.exe";
			if (!File.Exists(GeWatchPath)) {
				GeWatchPath = Path.GetDirectoryName(MyPath) + "\\..\\Bin64\\GeWatch.exe";
			}
			if (!File.Exists(GeWatchPath)) {
				GeWatchPath = Path.GetDirectoryName(MyPath) + "\\..\\..\\..\\..\\..\\..\\DornezoCAM40\\Exe\\Bin64\\GeWatch.exe";
			}
			if (File.Exists(GeWatchPath)) return Run(GeWatchPath);
			return false;
		}

		public void Watch(ISTGeWatchable obj) {
			if (obj == null) return;
			obj.SaveToWatch(this);
		}

		/// <summary>
		/// A null or empty name skips the wrapper object; otherwise the output is enclosed in a
		/// named object that is closed in finally.
		/// </summary>
		public void Watch(ISTGeWatchable obj, string name) {
			if (!string.IsNullOrEmpty(name)) OpenObject(name);
			try {
				Watch(obj);
			} finally {
				if (!string.IsNullOrEmpty(name)) CloseObject();
			}
		}
		#endregion
	}
}
