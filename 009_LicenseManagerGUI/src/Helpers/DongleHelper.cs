/*
 * Watches for a change in the number of USB devices that UsbBrowser reports. It polls on a
 * background task about every half second and records in State whether the count went up or down.
 * When the count changes, the callback is asked whether scanning may stop. If the callback returns
 * anything but true, a new scan starts with a fresh baseline. A null callback ends scanning after
 * the first change.
 */
using System;
using System.Threading.Tasks;

namespace LicenseManagerGUI.Helpers
{
	public class DongleHelper
	{
		public static UsbPortState State { get; private set; }

		public static void StartScanForDongle(Func<bool> UsbDonglePluggedCallBack_CanIStop)
		{
			Task.Run(() =>
			{
				if (PeriodicCheckForNewUsbDevices(TimeSpan.FromSeconds(1),
					new System.Threading.CancellationTokenSource().Token) == true)
				{
					if (UsbDonglePluggedCallBack_CanIStop != null && UsbDonglePluggedCallBack_CanIStop.Invoke() != true)
					{
						StartScanForDongle(UsbDonglePluggedCallBack_CanIStop);
					}
				}
			});
		}

		private static bool PeriodicCheckForNewUsbDevices(TimeSpan interval,
			System.Threading.CancellationToken cancellationToken)
		{
			using (var aggregateToken =
				   System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
			{
				var lastDevicesCount = 0;

				while (!cancellationToken.IsCancellationRequested)
				{
					int currentDevicesCount = UsbBrowser.LookUpUsbDeviceAddresses().Count;

					// Equal counts also give DeviceRemoved. For example, polls of 3 then 3 set
					// DeviceRemoved, and 3 then 4 set NewDeviceConnected.
					State = currentDevicesCount > lastDevicesCount ? UsbPortState.NewDeviceConnected : UsbPortState.DeviceRemoved;

					// The first poll only sets the baseline, because lastDevicesCount is still 0.
					if (lastDevicesCount != 0 && currentDevicesCount != lastDevicesCount)
					{
						aggregateToken.Cancel();
						return true;
					}

					lastDevicesCount = currentDevicesCount;

					Task.Delay(interval, cancellationToken);
					System.Threading.Thread.Sleep(500);
				}

				return false;
			}
		}
	}
}
