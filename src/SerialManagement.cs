/*
 * Reads the SERIAL7 entry of the DEFAULT section from an INI file through the kernel32
 * private-profile functions. It overwrites that entry with a supplied serial when the stored one
 * looks like a demo serial or does not split into at least five parts. Results are logged through
 * MSIManagement, so the installer handle must already be set.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

using InstallShield.Interop;

namespace CDInstallHelper
{
	public class SerialManagement
	{
        /// <summary>
        /// Bit 10, tested in the second dot-separated group of the serial read as hexadecimal.
        /// </summary>
        public const int DemoBit = 0x0400;


		[DllImport("kernel32")]
		private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);


		private static void IniWriteValue(string Path, string Section, string Key, string Value)
		{
			WritePrivateProfileString(Section, Key, Value, Path);
		}

		/// <summary>
		/// A missing file or key returns the empty default. That splits into one part, which is
		/// fewer than five, so the entry gets written.
		/// </summary>
		private static string IniReadValue(string Path, string Section, string Key)
		{
			StringBuilder sb = new StringBuilder(255);
			GetPrivateProfileString(Section, Key, "", sb, 255, Path);
			return sb.ToString();
		}

		public static void CheckDemoAndSetSerialNumber(string path, string newSerialNumber)
		{
			try
			{
				string serialNumber = IniReadValue(path, "DEFAULT", "SERIAL7");

				string[] serialNumberInArray = serialNumber.Split(new char[] { '.' });

				MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, "Read SerialNumber: ", serialNumber);

                // For example, "x.0C00.x.x.x" has five parts and a second group of 0xC00, and
                // 0xC00 & 0x400 = 0x400, so the entry is replaced. The || short-circuits, so the
                // hex parse runs only when there are at least five parts. A non-hex second group
                // throws FormatException, which is caught, logged, and leaves the file unchanged.
                if (serialNumberInArray.Count() < 5 || ((int.Parse(serialNumberInArray[1], NumberStyles.HexNumber) & DemoBit) == DemoBit))
				{
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, "SerialNumber contains DEMO-Flag or doesnt fit SerialNumber pattern");

					IniWriteValue(path, "DEFAULT", "SERIAL7", newSerialNumber);

					MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, "Write SerialNumber: ", newSerialNumber);
				}
			}
			catch (Exception ex)
			{
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, ex.Message);
			}
		}
	}
}
