/*
 * Queries WMI for USB hardware. IsAnyDongleConnected scans Plug and Play entities whose device ID
 * starts with USB for captions containing any of a fixed set of keywords. LookUpUsbDeviceAddresses
 * lists device IDs from USB controller associations, and GetUsbDevices fetches the matching entity
 * objects. QueryMi is the shared helper that runs a WQL query.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using LicenseManagerLib.Controller.Log;

namespace LicenseManagerGUI.Helpers
{
	public class UsbBrowser
	{
		/// <summary>
		/// The caption is lowercased, so keyword matching ignores case, and the method returns on
		/// the first hit. Query errors, and a null caption that makes ToString throw, are logged
		/// and give false.
		/// </summary>
		public static bool IsAnyDongleConnected()
		{
			var result = false;
			try
			{
				var searcher =
					new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity where DeviceID Like \"USB%\"");

				foreach (var queryObj in searcher.Get())
				{
					foreach (var prop in queryObj.Properties)
					{
						if (prop.Name == "Caption")
						{
							var device = prop.Value.ToString().ToLower();

							if (device.Contains("guardant") || device.Contains("stealth") || device.Contains("matrix") ||
								device.Contains("hasp") || device.Contains("smart lock"))
							{
								return true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
			}

			return result;
		}

		public static IList<ManagementBaseObject> GetUsbDevices()
		{
			var deviceAddresses = LookUpUsbDeviceAddresses();
			var usbDevices = new List<ManagementBaseObject>();

			foreach (var deviceAddress in deviceAddresses)
			{
				var queryCollection =
					QueryMi("Select * from Win32_PnPEntity where PNPDeviceID = " + deviceAddress);

				foreach (var device in queryCollection)
				{
					usbDevices.Add(device);
				}
			}

			return usbDevices;
		}

		public static IList<string> LookUpUsbDeviceAddresses()
		{
			var usbControllerDevices = QueryMi("Select * from Win32_USBControllerDevice");

			var deviceAddresses = new List<string>();

			foreach (var usbDevice in usbControllerDevices)
			{
				var addr = (string) usbDevice.GetPropertyValue("Dependent");
				// Keeps everything after the first "DeviceID=" in the Dependent object path,
				// quotes included. GetUsbDevices then appends this text directly to its WHERE
				// clause.
				addr = addr.Split(new[] {"DeviceID="}, 2, StringSplitOptions.None)[1];
				deviceAddresses.Add(addr);
			}

			return deviceAddresses;
		}

		public static ManagementObjectCollection QueryMi(string query)
		{
			using (var searcher = new ManagementObjectSearcher(query))
			{
				return searcher.Get();
			}
		}
	}
}
