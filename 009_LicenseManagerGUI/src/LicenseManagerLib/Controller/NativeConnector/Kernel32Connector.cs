/*
 * Reads the serial number of the volume that holds the Windows system folder through the Win32
 * GetVolumeInformationW call and gives it as text. Any exception is logged, and any failure gives
 * an empty string.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using LicenseManagerLib.Controller.Log;

namespace LicenseManagerLib.Controller.NativeConnector
{
    public class Kernel32Connector
    {
        /// <summary>
        /// The W entry point with the Unicode charset passes strings as UTF-16; the serial number,
        /// component length and flags come back through the ref arguments.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetVolumeInformationW")]
        private static extern bool GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer,
            UInt32 VolumeNameSize, ref UInt32 VolumeSerialNumber, ref UInt32 MaximumComponentLength,
            ref UInt32 FileSystemFlags, StringBuilder FileSystemNameBuffer, UInt32 FileSystemNameSize);

        /// <summary>
        /// Serial number of the system volume as 8 hex digits (the id a software licence is bound to);
        /// "" when it can't be read.
        /// </summary>
        public static string GetVolumeSN()
        {
            try
            {
                uint serial = 0, maxLength = 0, flags = 0;
                string root = Path.GetPathRoot(Environment.SystemDirectory);
                // The call fills both name buffers, but they are not read afterwards; a serial of
                // 0x1A2B formats as "00001A2B".
                if (GetVolumeInformation(root, new StringBuilder(256), 256, ref serial, ref maxLength, ref flags, new StringBuilder(256), 256))
                    return serial.ToString("X8");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return "";
        }
    }
}
