/*
 * Derives a short machine-bound identifier by hashing a volume serial number, the computer name
 * and the application id together. For a portable install, the serial comes from the drive the
 * application runs from and the computer name is left out, so the value follows the removable
 * drive. Otherwise it uses the system drive's serial and the computer name. A failure while
 * reading these leaves the failed parts empty, and a hash is still produced.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Belverel.SQLTools.Tasks;

namespace Belverel.SQLTools.Explorer
{
    class Security
    {
        internal Security()
        {
        }

        /// <summary>
        /// Hashes the UTF-16 text "serial-name-appid" with SHA-1 and keeps only the last 10 of its
        /// 20 bytes, written as uppercase hex. The counter a reaches 2 at bytes 11, 13, 15, 17 and
        /// 19, and the last-byte check drops a trailing dash, so the result is always five groups
        /// of four hex digits joined by dashes, 24 characters long.
        /// </summary>
        internal static string ComputeMachineHash()
        {
            string hashSource = string.Empty;
            string diskSerial = string.Empty;
            string macAddress = string.Empty;

            try
            {
                Volume vol = new Volume();
                if (Global.Instance.UsbInstall)
                {
                    // Substring(0, 1) takes the drive letter of the application directory, and
                    // GetVolumeSerial adds the root suffix.
                    diskSerial = vol.GetVolumeSerial(Global.Instance.ApplicationDirectory.Substring(0, 1));
                }
                else
                {
                    diskSerial = vol.GetVolumeSerial();
                    macAddress = Environment.MachineName;
                }
            }
            catch
            {
            }

            hashSource = string.Format("{0}-{1}-{2}", diskSerial, macAddress, Global.Instance.APP_ID);

            string result = string.Empty;
            int a = 0;
            SHA1 algorithm = new SHA1CryptoServiceProvider();
            byte[] bytes = algorithm.ComputeHash(Encoding.Unicode.GetBytes(hashSource));

            for (int x = bytes.Length / 2; x < bytes.Length; x++)
            {
                a += 1;
                result = result + string.Format("{0:X2}", bytes[x]);

                if (a == 2 && x != bytes.Length - 1)
                {
                    result += "-";
                    a = 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a volume serial number through the Win32 GetVolumeInformation call.
        /// </summary>
        class Volume
        {
            [DllImport("kernel32.dll")]
            static extern long GetVolumeInformation(string PathName, StringBuilder VolumeNameBuffer,
                UInt32 VolumeNameSize, ref UInt32 VolumeSerialNumber,
                ref UInt32 MaximumComponentLength, ref UInt32 FileSystemFlags,
                StringBuilder FileSystemNameBuffer, UInt32 FileSystemNameSize);

            public string GetVolumeSerial()
            {
                // Uses the drive letter of the system directory.
                return GetVolumeSerial(Environment.SystemDirectory.Substring(0, 1));
            }

            public string GetVolumeSerial(string strDriveLetter)
            {
                UInt32 serNum = 0;
                UInt32 maxCompLen = 0;
                StringBuilder VolLabel = new StringBuilder(256);
                UInt32 VolFlags = 0;
                StringBuilder FSName = new StringBuilder(256);

                // Turns a letter such as "C" into the root path "C:\" that the call expects.
                strDriveLetter += @":\";

                GetVolumeInformation(strDriveLetter, VolLabel, (UInt32)VolLabel.Capacity, ref serNum, ref maxCompLen,
                                     ref VolFlags, FSName, (UInt32)FSName.Capacity);

                // The unsigned 32-bit serial is returned in decimal, so the text is never
                // negative; serNum starts at 0 and stays 0 if the call does not set it.
                return Convert.ToString(serNum);
            }
        }
    }
}
