/*
 * Locates a server on the local network. Host names are read from the output of net view, and each
 * host is queued on a shared task pool. Each probe opens TCP connections to fixed ports plus an
 * optional extra one and sends a port request. It then parses a port number from any reply that
 * carries the expected prefix. When a probe gets a nonzero port, it records that host and cancels
 * the caller's token source, which stops further hosts from being queued. Other helpers check
 * whether a string starts like a host name and resolve names to addresses.
 */
using LicenseManagerLib.Controller.Log;
using LicenseManagerLib.Model.Netlock;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static LicenseManagerGUI.App;

namespace LicenseManagerGUI.Helpers
{
	public class NetlockServerHelper
	{
		/// <summary>
		/// The pool is sized by the processor count and is shared by every call to
		/// GetNetLockServerInfo.
		/// </summary>
		private static readonly TaskPool SearchServersTaskPool = new TaskPool(Environment.ProcessorCount);

		private static readonly List<int> StandartServerPorts = new List<int>()
		{
			10099, 10100
		};

		private const string Port_Command = "Get_Port";
		private const string Port_Answer = "STPort:";
		private const int WaitTime = 1000;
		
		/// <summary>
		/// Returns null when no host answers. Exceptions from enumerating hosts or queuing probes
		/// are logged and swallowed, and whatever server was already found is returned.
		/// </summary>
		public static async Task<NetLockServerInfo> GetNetLockServerInfo(CancellationTokenSource cancellationTokenSource)
        {
			NetLockServerInfo server = null;

            try
            {
                foreach (var networkHostName in GetNetworkHostNames())
                {
					if (cancellationTokenSource.IsCancellationRequested)
						break;

                    await SearchServersTaskPool.Add(async () =>
					{
						var port = await GetConnectionPortToHostAsync(networkHostName);
						if (port != 0)
						{
							server = new NetLockServerInfo(networkHostName, port);
							cancellationTokenSource.Cancel();
						}
					});
				}
			}
			catch (Exception ex)
            {
				Logger.Error(ex);
            }

			return await Task.FromResult(server);
		}

		/// <summary>
		/// Tries the standard ports in order, then checkPort if it is nonzero. Returns the port
		/// number parsed from the first reply with the expected prefix, which need not equal the
		/// port that was dialed. Returns 0 when no port gives such a reply.
		/// </summary>
		public static async Task<int> GetConnectionPortToHostAsync(string compName, int checkPort = 0)
		{
			var ports = new List<int>();
			ports.AddRange(StandartServerPorts);
			if (checkPort != 0)
				ports.Add(checkPort);

			foreach (var port in ports)
			{
				try
				{
					using (var client = new TcpClient())
					{
						// Waits at most WaitTime (1000 ms). If the connection is not made by then,
						// Connected is false and the loop moves on to the next port.
						client.ConnectAsync(compName, port).Wait(WaitTime);

						if (client.Connected)
						{
							var stream = client.GetStream();
							// A single read into 20 bytes, so the whole reply must arrive in one
							// read and fit. Unread bytes stay zero and decode as NUL characters,
							// which neither Contains nor the digit regex matches.
							var answerData = new byte[20];

							var sendData = Encoding.UTF8.GetBytes($"{Port_Command}\n");

							await stream.WriteAsync(sendData, 0, sendData.Length);
							await stream.ReadAsync(answerData, 0, answerData.Length);

							var answerString = Encoding.UTF8.GetString(answerData);
							if (answerString.Contains(Port_Answer))
							{
								// For example, a reply of "STPort:5000" gives 5000. If the reply
								// has no digits, int.Parse of the empty string throws; the catch
								// logs it and the next port is tried.
								return await Task.FromResult(int.Parse(GetPortFromAnswer(answerString)));
							}
						}
						client.Close();
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			}

			return await Task.FromResult(0);
		}
		
		/// <summary>
		/// Runs net.exe view and keeps lines that start with a backslash. Each name is taken from
		/// index 2 up to the first space and uppercased; for example, "\\PC01    Office" gives
		/// "PC01". A matching line without a space makes Substring throw. On any exception, the
		/// loopback address is added after the names already collected.
		/// </summary>
		private static List<string> GetNetworkHostNames()
		{
			var hostNames = new List<string>();
			try
			{
				using (Process proc = new Process())
				{
					proc.StartInfo.FileName = "net.exe";
					proc.StartInfo.CreateNoWindow = true;
					proc.StartInfo.Arguments = $"view";
					proc.StartInfo.RedirectStandardOutput = true;
					proc.StartInfo.UseShellExecute = false;
					proc.StartInfo.RedirectStandardError = true;
					proc.Start();

					StreamReader reader = new StreamReader(proc.StandardOutput.BaseStream,
					proc.StandardOutput.CurrentEncoding);
					string line = "";
					while ((line = reader.ReadLine()) != null)
					{
						if (line.StartsWith(@"\"))
						{
							hostNames.Add(
								line.Substring(2).Substring(0,
									line.Substring(2).IndexOf(" "))
								.ToUpper());
						}
					}

					reader.Close();

					// Output has already been read to the end, so this only waits up to one second
					// for the process to exit.
					proc.WaitForExit(WaitTime);
				}
			}
			catch (Exception ex)
            {
				hostNames.Add("127.0.0.1");
				Logger.Error(ex);
			}

            Logger.Log("[GetNetworkHostNames] Finded local hostnames", LicenseManagerLib.Controller.Log.LogMessageLevel.Info);
            return hostNames;
		}

		public static bool IsHostName(string hostName)
		{
			var result = false;
			try
			{
				if (hostName != null && hostName.Length > 0)
				{
					var regex = new Regex(@"^[a-zA-Z].*");
					result = regex.Match(hostName).Success;
				}
			}
            catch (Exception)
            {
            }

			return result;
		}
		/// <summary>
		/// Returns the first address DNS gives. On any failure, including an empty result that
		/// makes the index throw, the input is returned unchanged.
		/// </summary>
		public static string GetHostAdressByHostName(string hostName)
		{
			try
			{
				var hosts = Dns.GetHostAddresses(hostName);
				return hosts[0].ToString();
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return hostName;
			}
		}

		/// <summary>
		/// Lists computers through the WinNT directory provider: it takes the root's children, then
		/// their children whose schema class is Computer. It falls back to the loopback address on
		/// error.
		/// </summary>
		private static List<string> GetNetworkHostNamesOld()
		{
			var hostNames = new List<string>();
			try
			{
				using (var root = new DirectoryEntry("WinNT:"))
				{
					hostNames.AddRange(root.Children.Cast<DirectoryEntry>()
						.SelectMany(x => x.Children.Cast<DirectoryEntry>())
						.Where(c => c.SchemaClassName == "Computer")
						.Select(c => c.Name)
						.ToList());
				}
			}
			catch (Exception ex)
            {
				hostNames.Add("127.0.0.1");
				Logger.Error(ex);
			}
				
			return hostNames;
		}

		/// <summary>
		/// Returns the first run of digits in the reply, or an empty string if there is none.
		/// </summary>
		private static string GetPortFromAnswer(string answer)
		{
			var regex = new Regex(@"\d+");
			var m = regex.Match(answer);
			if (m.Success)
			{
				return m.Value;
			}
			else
			{
				return "";
			}
		}

	} // NetlockServerHelper
}
