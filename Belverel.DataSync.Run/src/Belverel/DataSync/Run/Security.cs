/*
 * Derives a short machine-bound identifier by hashing a fingerprint built from a volume serial
 * number, the machine name and the application id. The nested Volume class reads the serial
 * through the Win32 GetVolumeInformation call. ComputeMachineHash then formats half of the SHA-1
 * digest as dash-separated hex.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace Belverel.DataSync.Run
{
	internal class Security
	{
		#region Hardware Key Generation

		class Volume
		{
			[System.Runtime.InteropServices.DllImport("kernel32.dll")]
			private static extern long GetVolumeInformation(
			   string PathName,
			   System.Text.StringBuilder VolumeNameBuffer,
			   UInt32 VolumeNameSize,
			   ref UInt32 VolumeSerialNumber,
			   ref UInt32 MaximumComponentLength,
			   ref UInt32 FileSystemFlags,
			   System.Text.StringBuilder FileSystemNameBuffer,
			   UInt32 FileSystemNameSize
			);

			public string GetVolumeSerial()
			{
				return GetVolumeSerial(Environment.SystemDirectory.Substring(0, 1));
			}

			/// <summary>
			/// Appends :\ to the letter, so C becomes C:\. If the call fails, serialNum stays 0 and
			/// "0" is returned.
			/// </summary>
			public string GetVolumeSerial(string strDriveLetter)
			{
				uint serialNum = 0;
				uint maxCompLen = 0;

				StringBuilder VolLabel = new StringBuilder(256);
				UInt32 VolFlags = new UInt32();
				StringBuilder FSName = new StringBuilder(256);

				strDriveLetter += ":\\";

				GetVolumeInformation(strDriveLetter, VolLabel, (UInt32)VolLabel.Capacity, ref serialNum, ref maxCompLen, ref VolFlags, FSName, (UInt32)FSName.Capacity);

				return Convert.ToString(serialNum, CultureInfo.InvariantCulture);
			}
		}
		
		#endregion

		#region LocalMachineKey

		internal static string ComputeMachineHash()
		{
			string strVolumeSerial = string.Empty;
			string strFingerPrint = string.Empty;
			string strMachineName = string.Empty;

			Volume V;
			
			try
			{
				V = new Volume();
				// For a USB install, the serial comes from the drive holding the application and
				// the machine name stays empty. The hash then follows that drive rather than the
				// computer.
				if (Global.Instance.UsbInstall)
				{
					strVolumeSerial = V.GetVolumeSerial(Global.Instance.ApplicationDirectory.Substring(0, 1));
				}
				else
				{
					strVolumeSerial = V.GetVolumeSerial();
					strMachineName = Environment.MachineName;
				}
			}
			catch { }

			strFingerPrint = string.Format("{0}-{1}-{2}", strVolumeSerial, strMachineName, Global.Instance.APP_ID);

			string strUUID = string.Empty;
			int count = 0;

			SHA1 sha1 = new SHA1CryptoServiceProvider();
			Byte[] retVal = sha1.ComputeHash(System.Text.Encoding.Unicode.GetBytes(strFingerPrint));

			// Only the last 10 of the 20 SHA-1 bytes are used, two bytes per group. The result is
			// 20 hex digits in five groups of four joined by four dashes, such as
			// 1A2B-3C4D-5E6F-7081-92A3.
			for (int i = retVal.Length / 2; i < retVal.Length; i++)
			{
				count++;
				strUUID += String.Format("{0:X2}", retVal[i]);
				if (count == 2 && i != retVal.Length - 1)
				{
					strUUID += "-";
					count = 0;
				}
			}

			return strUUID;
		}

		#endregion
	}
}
