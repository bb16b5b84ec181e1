/*
 * Keeps one static Windows Installer handle that every helper class shares, together with registry
 * helpers that work under HKEY_LOCAL_MACHINE. SetMsiHandle must be called before logging or
 * property access. MessageStatus silently does nothing while no handle is set, whereas the
 * property methods use the field directly. Each message goes to the installer as an Info record
 * whose field 0 is a template, for example "CD_EXECUTE: [1] [2] [3]", filled from the following
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using InstallShield.Interop;

using Microsoft.Win32;




namespace CDInstallHelper
{
	public class MSIManagement
	{
		/// <summary>
		/// Shared by all callers. SetMsiHandle overwrites it and ReleaseMsiHandle disposes it and
		/// resets it to null.
		/// </summary>
		private static Msi.Install msi = null;

		public static void SetMsiHandle(int _msiHandle)
		{
			msi = Msi.CustomActionHandle(_msiHandle);
		}

		/// <summary>
		/// The handle is disposed and the field reset, so later messages are dropped until the
		/// next Set call.
		/// </summary>
		public static void ReleaseMsiHandle()
		{
			if (msi != null)
			{
				msi.Dispose();
				msi = null;
			}
		}

		/// <summary>
		/// The installer replaces [n] in field 0 with field n. For example, (ERROR, "Copy", "x") is
		/// logged as "CD_EXECUTE: ERROR: Copy x".
		/// </summary>
		public static void MessageStatus(Enum messageType, string message, string additional)
		{
			if (msi != null)
			{
				using (Msi.Record record = new Msi.Record(4))
				{
					record.SetString(0, "CD_EXECUTE: [1] [2] [3]");
					record.SetString(1, GetMessageType(messageType));
					record.SetString(2, message);
					record.SetString(3, additional);

					msi.ProcessMessage(Msi.InstallMessage.Info, record);
				}
			}
		}

		public static void MessageStatus(Enum messageType, string message, string additional, string moreAdditional)
		{
			if (msi != null)
			{
				using (Msi.Record record = new Msi.Record(5))
				{
					record.SetString(0, "CD_EXECUTE: [1] [2] [3] [4]");
					record.SetString(1, GetMessageType(messageType));
					record.SetString(2, message);
					record.SetString(3, additional);
					record.SetString(4, moreAdditional);

					msi.ProcessMessage(Msi.InstallMessage.Info, record);
				}
			}
		}

		/// <summary>
		/// The record has four fields, but only 0 to 2 are filled, matching the two placeholders in
		/// the template.
		/// </summary>
		public static void MessageStatus(Enum messageType, string message)
		{
			if (msi != null)
			{
				using (Msi.Record record = new Msi.Record(4))
				{
					record.SetString(0, "CD_EXECUTE: [1] [2]");
					record.SetString(1, GetMessageType(messageType));
					record.SetString(2, message);

					msi.ProcessMessage(Msi.InstallMessage.Info, record);
				}
			}
		}

		/// <summary>
		/// The argument must box a MESSAGETYPE value, because unboxing another enum type throws. A
		/// value with no case gives an empty prefix.
		/// </summary>
		private static string GetMessageType(Enum messageType)
		{
			switch ((MESSAGETYPE)messageType)
			{
				case MESSAGETYPE.INFO:
					return "INFO:";

				case MESSAGETYPE.WARNING:
					return "WARNING:";

				case MESSAGETYPE.ERROR:
					return "ERROR:";

				case MESSAGETYPE.SUCCESS:
					return "SUCCESS:";
			}
			return "";
		}

		/// <summary>
		/// There is no null check, so calling this before SetMsiHandle throws
		/// NullReferenceException.
		/// </summary>
		public static string GetMSIPropertyValue(string propertyName)
		{
			// Evaluates the formatted string that is assigned to the specified property in an MSI package.
			// Return string: current property value.
			return msi.GetProperty(propertyName);
		}

		/// <summary>
		/// Failures of SetProperty, including a missing handle, are caught and logged as ERROR
		/// instead of being thrown. Success is logged as SUCCESS with "name -&gt; value".
		/// </summary>
		public static void SetMSIPropertyValue(string propertyName, string propertyValue)
		{
			try
			{
				msi.SetProperty(propertyName, propertyValue);
				MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, propertyName + " -> " + propertyValue);
			}
			catch (Exception ex)
			{
				MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, propertyName + " " + ex.Message);
			}
		}
	}

	class RegistryManagement
	{
		public static bool RegistryKeyExists(string pathToKey)
		{
			RegistryKey rkSub = Registry.LocalMachine.OpenSubKey(pathToKey);
			if (rkSub == null)
			{
				return false;
			}
			rkSub.Close();
			return true;
		}

		/// <summary>
		/// Splits at the last backslash. "SOFTWARE\A\B\9.0" opens "SOFTWARE\A\B" writable and
		/// deletes the subtree "9.0" if it exists, and returns true even when the leaf was absent.
		/// A path with no backslash makes Remove throw, and a missing parent makes subKey null.
		/// Both are caught and return false.
		/// </summary>
		public static bool DeleteRegistryKey(string pathToSubKey)
		{
			try	//delete subkey
			{
				RegistryKey subKey = Registry.LocalMachine.OpenSubKey(
					pathToSubKey.Remove(pathToSubKey.LastIndexOf('\\'), pathToSubKey.Length - pathToSubKey.LastIndexOf('\\')),
					true);

				RegistryKey leafKey = subKey.OpenSubKey(
					pathToSubKey.Remove(0, pathToSubKey.LastIndexOf('\\') + 1),
					true);
				if (leafKey != null)
				{
					leafKey.Close();
					subKey.DeleteSubKeyTree(pathToSubKey.Remove(0, pathToSubKey.LastIndexOf('\\') + 1));
				}
				subKey.Close();

				MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, pathToSubKey);
				return true;
			}
			catch (Exception ex)
			{
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, pathToSubKey, ex.Message);
				return false;
			}
		}

		// Read registry key
		public static int GetRegistryKeyValue(string pathToKey, string valueName, ref string value)
		{
			try
			{
				RegistryKey rkSub = Registry.LocalMachine.OpenSubKey(pathToKey);

				if (pathToKey != null)
				{
					value = (string)rkSub.GetValue(valueName);
					rkSub.Close();
				}

				MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, value);
				return 1;
			}
			catch (Exception ex)
			{
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, valueName, ex.Message);
				return -1;
			}
		}
	}
}
