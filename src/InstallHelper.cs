/*
 * Provides the public entry points that a Windows Installer package calls as custom actions. They
 * copy folders, files and demo projects, register services and firewall entries, run setup tools,
 * and write installer properties. Each method first passes its installer handle to
 * MSIManagement.SetMsiHandle, so that log messages and property writes from the helper classes
 * reach the running installation, and then releases it. Many methods pack several values into one
 * semicolon-separated string, which they split and count before indexing. The Find... methods
 * locate an edition's demo project, falling back to the SUPERVISOR folder, and publish its
 * location as CDPROP_ properties, which later copy steps can take as input.
 */
using System;
using System.ServiceProcess;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.SqlServer.Management.Smo;
using InstallShield.Interop;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;





namespace CDInstallHelper
{
	/// <summary>
	/// Holds no state of its own: the installer handle lives in a static field of MSIManagement.
	/// Any method that releases it ends logging for any other call still running.
	/// </summary>
	public class InstallHelper
	{
		/// <summary>
		/// Reads one key from an INI-style file. Here it reads a key from a .wsp6 workspace file,
		/// which these methods treat as an INI file.
		/// </summary>
		[DllImport("kernel32")]
		static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

		/// <summary>
		/// Expects "source;target", for example "C:\a;D:\b". Parts after the second are ignored.
		/// With fewer than two parts nothing is copied, but the handle is still released.
		/// </summary>
		public void CopyDirectory(int _msiHandle, string sourceTargetSemicolonSeparated, string filePattern, bool searchSubdirectories)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string[] sourceTarget = sourceTargetSemicolonSeparated.Split(new char[] { ';' });
			if (sourceTarget.Count() >= 2)
			{
                FileManagement.CopyDirectory(sourceTarget[0], sourceTarget[1], filePattern, searchSubdirectories);
			}

			MSIManagement.ReleaseMsiHandle();
		}

		/// <summary>
		/// The name may carry an extension: "Svc.exe" is started as "Svc".
		/// </summary>
		public void StartService(int _msiHandle, string serviceName)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			// Without file extension
			ServiceManagement.StartService(Path.GetFileNameWithoutExtension(serviceName));

			MSIManagement.ReleaseMsiHandle();
		}

		public void StopService(int _msiHandle, string serviceName)
		{
			// Any exception, including one from setting the handle, is caught and discarded, so
			// the caller never sees a failure from this method.
			try
			{
				MSIManagement.SetMsiHandle(_msiHandle);

				// Without file extension
				ServiceManagement.StopService(Path.GetFileNameWithoutExtension(serviceName));

				MSIManagement.ReleaseMsiHandle();
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Registration passes false as the third argument, while RegisterAndAddToFirewallCOM
		/// passes true. The service is started only after registration, and only when startService
		/// is set.
		/// </summary>
		public void RegisterAndAddToFirewallService(int _msiHandle, string path, string serviceName, bool startService)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			ServiceManagement.RegisterAndAddToFirewallService(path, serviceName, false);
			if (startService)
			{
				// Without file extension
				ServiceManagement.StartService(Path.GetFileNameWithoutExtension(serviceName));
			}

			MSIManagement.ReleaseMsiHandle();
		}

		/// <summary>
		/// Makes the same call as the service variant but with the flag set to true.
		/// </summary>
		public void RegisterAndAddToFirewallCOM(int _msiHandle, string path, string serviceName)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			ServiceManagement.RegisterAndAddToFirewallService(path, serviceName, true);

			MSIManagement.ReleaseMsiHandle();
		}

		/// <summary>
		/// Adds the firewall entry only and does not register anything.
		/// </summary>
		public void AddtoFirewallService(int _msiHandle, string path, string serviceName)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

            ServiceManagement.AddToFirewallService(path, serviceName);

			MSIManagement.ReleaseMsiHandle();
		}

        /// <summary>
        /// Calls the registration once per split name, each with the same path and the flag false.
        /// </summary>
        public void RegisterAndAddToFirewallServiceList(int _msiHandle, string path, string serviceNamesSemicolonSeparated)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			foreach(string item in serviceNamesSemicolonSeparated.Split(new char[] { ';' }))
			{
				ServiceManagement.RegisterAndAddToFirewallService(path, item, false);
			}
			MSIManagement.ReleaseMsiHandle();
		}

		/// <summary>
		/// The firewall entry is removed first, whether or not the service exists. The file is then
		/// run with "-UnregSrv" only if a service under its extension-less name is installed, for
		/// example "Svc.exe" is checked as "Svc".
		/// </summary>
		public void UnregisterAndRemoveFromFirewallService(int _msiHandle, string path, string serviceFileName)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			ServiceManagement.RemoveFromFirewallService(path, serviceFileName);

			if (ServiceManagement.IsServiceInstalled(Path.GetFileNameWithoutExtension(serviceFileName)))
			{
				ServiceManagement.ExecuteCommandLine(path, serviceFileName, "-UnregSrv");
			}

			MSIManagement.ReleaseMsiHandle();
        }

        public void ExecuteCommandLine(int _msiHandle, string exePath, string exeName, string commandLineArgument)
        {
            MSIManagement.SetMsiHandle(_msiHandle);

            ServiceManagement.ExecuteCommandLine(exePath, exeName, commandLineArgument);

            MSIManagement.ReleaseMsiHandle();
        }

		/// <summary>
		/// Steps run in order. A stale host key is deleted, then vsta.exe runs from the InstallDir
		/// read from HKLM, then addinutil.exe rebuilds the pipeline store. If the MSBuild 3.5 key
		/// is missing, msbuildPath stays an empty string and is passed on as the tool folder.
		/// </summary>
		public void ExecuteVSTASetup(int _msiHandle)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string vstaPath = "";
			string msbuildPath = "";

			//Delete registry key
			string keyVSTAHost = @"SOFTWARE\Microsoft\VSTAHost\zenon\9.0";
			if(RegistryManagement.RegistryKeyExists(keyVSTAHost))
			{
				RegistryManagement.DeleteRegistryKey(keyVSTAHost);
			}

			//Execute VSTA Setup
			string regKeyVsta = @"SOFTWARE\Microsoft\VSTA\9.0\";
			RegistryManagement.GetRegistryKeyValue(regKeyVsta, "InstallDir", ref vstaPath);
			ServiceManagement.ExecuteCommandLine(vstaPath, "vsta.exe", "/hostid zenOn /setup");

			//Execute ADDINUTIL
			string regKeyMSBuild = @"SOFTWARE\Microsoft\MSBuild\ToolsVersions\3.5\";
			string pipelinePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), @"microsoft shared\VSTA\Pipeline\");

			if (RegistryManagement.RegistryKeyExists(regKeyMSBuild))
			{
				RegistryManagement.GetRegistryKeyValue(regKeyMSBuild, "MSBuildToolsPath", ref msbuildPath);
			}
			// GetDirectoryName strips the trailing backslash, so "...\Pipeline\" becomes
			// "...\Pipeline". A backslash directly before the closing quote would otherwise escape
			// the quote under Windows command-line parsing.
			ServiceManagement.ExecuteCommandLine(msbuildPath, "addinutil.exe", "-PipelineRoot:\"" + Path.GetDirectoryName(pipelinePath) + "\" -Rebuild");

			MSIManagement.ReleaseMsiHandle();
		}

		/// <summary>
		/// Expects "source;target;language[;helpFile]", and the help file defaults to main.chm.
		/// With fewer than three parts the indexing throws. The number is turned into a LANGUAGE
		/// member name. A number with no matching member gives null, so then only ENGLISH gets the
		/// true flag.
		/// </summary>
		public void CopyHelpLanguages(int _msiHandle, string sourcePath_targetPath_selectedLanguage_helpFileName)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string helpFileName = "main.chm";

			string[] parameters = sourcePath_targetPath_selectedLanguage_helpFileName.Split(new char[] { ';' });
			string sourcePath = parameters[0];
			string targetPath = parameters[1];
			int language = Convert.ToInt32(parameters[2]);
			if (parameters.Count() > 3)
			{
				helpFileName = parameters[3];
			}

			var targetLangList = Directory.GetDirectories(targetPath);

			// Each existing language folder under the target decides what is copied. If the source
			// has a same-named folder holding the help file, that folder is copied. English and
			// the selected language pass true, every other language passes false.
			foreach (var targetLang in targetLangList)
			{
				DirectoryInfo targetLangDirInfo = new DirectoryInfo(targetLang);

				if (File.Exists(Path.Combine(Path.Combine(sourcePath, targetLangDirInfo.Name), helpFileName)))
				{
					if (targetLangDirInfo.Name.Equals(Enum.GetName(typeof(LANGUAGE), LANGUAGE.ENGLISH)) ||	//Immer Englisch
						targetLangDirInfo.Name.Equals(Enum.GetName(typeof(LANGUAGE), language)))			//Landessprache
					{

						FileManagement.CopyHelpFiles(sourcePath, targetPath, targetLangDirInfo.Name, true);
					}
					else
					{
						FileManagement.CopyHelpFiles(sourcePath, targetPath, targetLangDirInfo.Name, false);
					}
				}
				else	//English als Fallback
				{
					// With no matching source, the source's ENGLISH folder is copied into this
					// language's target folder, with an empty language name and flag false.
					FileManagement.CopyHelpFiles(Path.Combine(sourcePath, Enum.GetName(typeof(LANGUAGE), LANGUAGE.ENGLISH)), Path.Combine(targetPath, targetLangDirInfo.Name), "", false);
				}
			}

			MSIManagement.ReleaseMsiHandle();
		}

		/// <summary>
		/// Every name in the list is passed to the kill helper, one after another. Empty entries,
		/// for example from a trailing ';', are skipped, as an empty name would match every process.
		/// </summary>
		public void TerminateProcesses(int _msiHandle, string processesNamesSemicolonSeparated)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			// Empty entries are dropped, so "a.exe;;b.exe;" kills only a.exe and b.exe.
			foreach(string item in processesNamesSemicolonSeparated.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				FileManagement.FindAndKillProcess(item);
			}

			MSIManagement.ReleaseMsiHandle();
		}

		/// <summary>
		/// Expects exactly "instance;source;destination". Each subfolder of source is a project
		/// whose folder name is also the database name. For example, source\Demo1 is copied to
		/// destination\Demo1 around a detach and attach of database Demo1.
		/// </summary>
		public void CopyDemoEditor(int _msiHandle, string sqlInstanceSourcePathDestinationPathSemicolonSeparated)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string[] parameters = sqlInstanceSourcePathDestinationPathSemicolonSeparated.Split(new char[] { ';' });

			try
			{
				string sqlInstance, sourcePath, destinationPath;

				if (parameters.Count() != 3)
				{
					MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name , "Missing parameter or too many parameters");
					// This return still passes through finally, which releases the handle.
					return;
				}
				
				sqlInstance = parameters[0];
				sourcePath = parameters[1];
				destinationPath = parameters[2];

				var demoProjectList = Directory.GetDirectories(sourcePath);
				foreach (var demoProject in demoProjectList)
				{
					string dbName = Path.GetFileName(demoProject);

					// The database is detached before the copy, so its files can be overwritten.
					// It is attached again afterwards; a failed copy is logged, and the remaining
					// projects go on.
					DatabaseManagement.DetachDatabase(sqlInstance, destinationPath, dbName);

					FileManagement.CopyDirectory(demoProject, Path.Combine(destinationPath, dbName), "*.*", true);

					DatabaseManagement.AttachDatabase(sqlInstance, destinationPath, dbName);
				}
			}
			catch (Exception ex)
			{
				// Since the catch lies outside the loop, an exception from any project ends the
				// loop at that project. Projects after it are not processed, and the database of
				// the failing project may stay detached.
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, ex.Message);
			}
			finally
			{
				MSIManagement.ReleaseMsiHandle();
			}
		}

		/// <summary>
		/// Expects exactly "source;destination". Any other count returns without a log entry,
		/// unlike the sibling methods. The whole tree is copied only when the source's top level
		/// holds a .wsp6 file.
		/// </summary>
		public void CopyDemoRuntime(int _msiHandle, string sourcePathDestinationPathSemicolonSeparated)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string[] parameters = sourcePathDestinationPathSemicolonSeparated.Split(new char[] { ';' });

			try
			{
				if (parameters.Count() != 2)
				{
					return;
				}

				string sourcePath, destinationPath;

				sourcePath = parameters[0];
				destinationPath = parameters[1];

				// Copy workspace to destinationPath folder (This has to be done because of the UserControlHMI error "Application Path not set")
				if (Directory.GetFiles(sourcePath, "*.wsp6").Any())
				{
					FileManagement.CopyDirectory(sourcePath, destinationPath, "*.*", true);
				}
			}
			catch (Exception ex)
			{
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, ex.Message);
			}
			finally
			{
				MSIManagement.ReleaseMsiHandle();
			}
		}

		/// <summary>
		/// Works like CopyDemoEditor: detach, copy and attach per subfolder. It also logs each
		/// project path before processing it.
		/// </summary>
		public void CopyEditorDemo(int _msiHandle, string sqlInstanceEditionSourcePathDestinationPathEditionSemicolonSeparated, string specificEditorPath)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string[] parameters = sqlInstanceEditionSourcePathDestinationPathEditionSemicolonSeparated.Split(new char[] { ';' });

			try
			{
				string sqlInstance, sourcePath, destinationPath;

				if (parameters.Count() != 3)
				{
					MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, "Missing parameter or too many parameters");
					return;
				}

				sqlInstance = parameters[0];
				sourcePath = parameters[1];
				destinationPath = parameters[2];

				var projectList = Directory.GetDirectories(sourcePath);

				foreach (var project in projectList)
				{
					MSIManagement.MessageStatus(MESSAGETYPE.INFO,"Editor Demo Project: ", project);

					string dbName = Path.GetFileName(project);

					DatabaseManagement.DetachDatabase(sqlInstance, destinationPath, dbName);

					FileManagement.CopyDirectory(project, Path.Combine(destinationPath, dbName), "*.*", true);

					DatabaseManagement.AttachDatabase(sqlInstance, destinationPath, dbName);
				}
			}
			catch (Exception ex)
			{
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, ex.Message);
			}
			finally
			{
				MSIManagement.ReleaseMsiHandle();
			}
		}

		/// <summary>
		/// The first part is the path of a .wsp6 file, and its parent folder is what gets copied.
		/// For example, "C:\demo\proj\a.wsp6;D:\rt" copies C:\demo\proj to D:\rt. Passing a folder
		/// instead, "C:\demo\proj", would copy C:\demo.
		/// </summary>
		public void CopyRuntimeDemo(int _msiHandle, string editionSourcePathDestinationPathSemicolonSeparated, string specificRuntimePath)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string[] parameters = editionSourcePathDestinationPathSemicolonSeparated.Split(new char[] { ';' });

			try
			{
				if (parameters.Count() != 2)
				{
					MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, "Missing parameter or too many parameters");
					return;
				}

				string sourcePath, destinationPath;

				sourcePath = parameters[0];
				destinationPath = parameters[1];

				MSIManagement.MessageStatus(MESSAGETYPE.INFO, "Runtime Demo Project found: ", sourcePath);

				// Copy all files in the directory, which contains the desired wsp6 file
				FileManagement.CopyDirectory(Path.GetDirectoryName(sourcePath), destinationPath, "*.*", true);
			}
			catch (Exception ex)
			{
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, ex.Message);
			}
			finally
			{
				MSIManagement.ReleaseMsiHandle();
			}
		}

		/// <summary>
		/// Searches editionSourcePath\edition\specificRuntimePath, then
		/// editionSourcePath\SUPERVISOR\specificRuntimePath. Path.Combine discards earlier parts if
		/// a later part is rooted. When a workspace is found, CDPROP_DEF30, CDPROP_WSP6 and
		/// CDPROP_RTPROJECTPATH are set. When none is found, no property is changed.
		/// </summary>
		public void FindEditionRuntimeDemo(int _msiHandle, string editionSourcePath, string edition, string specificRuntimePath, string section, string key)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			try
			{
				string pathToRuntimeDemo = Path.Combine(editionSourcePath, edition, specificRuntimePath);

				MSIManagement.MessageStatus(MESSAGETYPE.INFO, String.Format("Search {0} Edition Runtime Demo Project: {1}", edition, pathToRuntimeDemo));

				if (!Directory.Exists(pathToRuntimeDemo))	// Fallback: auf Supervisor Edition zugreifen
				{
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, String.Format("{0} Edition Runtime Demo Project not found - fallback mechanism to SUPERVISOR Edition", edition));

					pathToRuntimeDemo = Path.Combine(editionSourcePath, @"SUPERVISOR", specificRuntimePath);
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, String.Format("Search SUPERVISOR Edition Runtime Demo Project: {0}", pathToRuntimeDemo));

					if (!Directory.Exists(pathToRuntimeDemo))
					{
						MSIManagement.MessageStatus(MESSAGETYPE.INFO, String.Format("{0}/SUPERVISOR Runtime Demo Project not found! - cancel copy process", edition));
						// The finally block releases again. This is harmless, since
						// ReleaseMsiHandle does nothing once the field is null.
						MSIManagement.ReleaseMsiHandle();
						return;
					}
				}

				// Get first found wps6 file
				var wspFileList = Directory.GetFiles(pathToRuntimeDemo, "*.wsp6", SearchOption.TopDirectoryOnly);

				if (wspFileList.Any())
				{
					// Only the top level is searched, and with several .wsp6 files the first one
					// GetFiles returns is used.
					var wspFile = wspFileList.First();

					MSIManagement.MessageStatus(MESSAGETYPE.INFO, "Runtime Demo Project found: ", wspFile);

					// With a 255-character buffer, a longer value comes back cut to 254
					// characters. An empty or missing value is stored as a single space rather
					// than an empty string.
					StringBuilder _value = new StringBuilder(255);
					GetPrivateProfileString(section, key, "", _value, 255, wspFile);
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, "Change Property: CDPROP_DEF30 ->", string.IsNullOrEmpty(_value.ToString()) ? " " : _value.ToString());
					MSIManagement.SetMSIPropertyValue("CDPROP_DEF30", string.IsNullOrEmpty(_value.ToString()) ? " " : _value.ToString());

					// Save path to property 'CDPROP_WSP6'
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, "Change Property: CDPROP_WSP6 ->", Path.GetFileName(wspFile));
					MSIManagement.SetMSIPropertyValue("CDPROP_WSP6", Path.GetFileName(wspFile));

					// Save path to property 'CDPROP_RTPROJECTPATH'
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, "Change Property: CDPROP_RTPROJECTPATH ->", Path.GetDirectoryName(wspFile));
					MSIManagement.SetMSIPropertyValue("CDPROP_RTPROJECTPATH", Path.GetDirectoryName(wspFile));

				}
				else
				{
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, String.Format("Runtime Demo Project ({0}) not found!", "*.wsp6"));
				}
			}
			catch (Exception ex)
			{
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, ex.Message);
			}
			finally
			{
				MSIManagement.ReleaseMsiHandle();
			}
		}

		/// <summary>
		/// Uses the same edition-then-SUPERVISOR fallback as FindEditionRuntimeDemo. A DB.INI
		/// anywhere below the folder qualifies it. CDPROP_SQLPROJECTPATH is then set to the
		/// searched folder itself, not to the subfolder holding DB.INI.
		/// </summary>
		public void FindEditionEditorDemo(int _msiHandle, string editionSourcePath, string edition, string specificEditorPath)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			try
			{
				string pathToEditorDemo = Path.Combine(editionSourcePath, edition, specificEditorPath);

				MSIManagement.MessageStatus(MESSAGETYPE.INFO, String.Format("Search {0} Edition Editor Demo Project: {1}", edition, pathToEditorDemo));

				if (!Directory.Exists(pathToEditorDemo))	// Fallback: auf Supervisor Edition zugreifen
				{
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, String.Format("{0} Edition Editor Demo Project not found - fallback mechanism to SUPERVISOR Edition", edition));

					pathToEditorDemo = Path.Combine(editionSourcePath, @"SUPERVISOR", specificEditorPath);
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, String.Format("Search SUPERVISOR Edition Editor Demo Project: {0}", pathToEditorDemo));

					if (!Directory.Exists(pathToEditorDemo))
					{
						MSIManagement.MessageStatus(MESSAGETYPE.INFO, String.Format("{0}/SUPERVISOR Editor Demo Project not found! - cancel copy process", edition));
						MSIManagement.ReleaseMsiHandle();
						return;
					}
				}

				// Get DB.INI in sub folder
				var dbIniFileList = Directory.GetFiles(pathToEditorDemo, "DB.INI", SearchOption.AllDirectories);

				if (dbIniFileList.Any())
				{
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, "Change Property: CDPROP_SQLPROJECTPATH ->", pathToEditorDemo);
					MSIManagement.SetMSIPropertyValue("CDPROP_SQLPROJECTPATH", pathToEditorDemo);
				}
				else
				{
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, String.Format("Editor Demo Project ({0}) not found!", "DB.INI"));
				}
			}
			catch (Exception ex)
			{
				MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, ex.Message);
			}
			finally
			{
				MSIManagement.ReleaseMsiHandle();
			}
		}

		/// <summary>
		/// Does nothing if sourcePath is missing or holds no .wsp6 file. FirstOrDefault then yields
		/// null, and File.Exists(null) is false. Unlike FindEditionRuntimeDemo, an empty value is
		/// written to CDPROP_DEF30 as an empty string.
		/// </summary>
		public void GetCDPROPS(int _msiHandle, string sourcePath, string section, string key)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			if (Directory.Exists(sourcePath))
			{
				// Get WSP6 file, there should only be one with this extension
				string searchPattern = "*.wsp6";
				var wspList = Directory.GetFiles(sourcePath, searchPattern);
				string wspFilePath = wspList.FirstOrDefault();

				// Get CDVersionNumber (CDDEF3.0) from WSP6
				if (File.Exists(wspFilePath))
				{
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, "Workspace found: ", wspFilePath);
					StringBuilder _value = new StringBuilder(255);
					GetPrivateProfileString(section, key, "", _value, 255, wspFilePath);
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, "CDPROP_DEF30", wspFilePath);
					MSIManagement.MessageStatus(MESSAGETYPE.INFO, "CDPROP_WSP6", Path.GetFileName(wspFilePath));
					MSIManagement.SetMSIPropertyValue("CDPROP_DEF30", _value.ToString());
					MSIManagement.SetMSIPropertyValue("CDPROP_WSP6", Path.GetFileName(wspFilePath));
				}
			}

			MSIManagement.ReleaseMsiHandle();
		}
        /// <summary>
        /// Expects "source;relativeDestination". The destination sits under the CommonProgramW6432
        /// folder: with that set to C:\Program Files\Common Files, "D:\x;Sub\Bin" copies into
        /// C:\Program Files\Common Files\Sub\Bin. For a service, the order stop, copy, register,
        /// start means the file is replaced while the service is not running.
        /// </summary>
        public void UpdateCommon64Files(int _msiHandle, string sourePathPartlyDestinationPathSemicolonSeparated, string fileName, bool isService)
        {
            MSIManagement.SetMsiHandle(_msiHandle);

            string[] sourePathDestinationPartly = sourePathPartlyDestinationPathSemicolonSeparated.Split(new char[] { ';' });
            if (sourePathDestinationPartly.Count() >= 2)
            {
                if (isService)
                {
                    ServiceManagement.StopService(Path.GetFileNameWithoutExtension(fileName));
                }
                string destPath = Path.Combine(Environment.GetEnvironmentVariable("CommonProgramW6432"), sourePathDestinationPartly[1]);
                if (!Directory.Exists(destPath))
                {
                    Directory.CreateDirectory(destPath);
                }
                FileManagement.CopyFile(sourePathDestinationPartly[0], fileName, destPath, fileName, true, false);
                if (isService)
                {
                    ServiceManagement.RegisterService(destPath, fileName);
                    ServiceManagement.StartService(Path.GetFileNameWithoutExtension(fileName));
                }
            }

            MSIManagement.ReleaseMsiHandle();
        }
		/// <summary>
		/// Needs exactly "sourceFolder;destinationFolder". It copies with the last CopyFile flag
		/// false and then sets attributes on the destination file.
		/// </summary>
		public void CopyFile(int _msiHandle, string sourcePathDestinationPathSemicolonSeparated, string sourceFileName, string destinationFileName)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string[] parameters = sourcePathDestinationPathSemicolonSeparated.Split(new char[] { ';' });

			if (parameters.Count() != 2)
			{
				MSIManagement.ReleaseMsiHandle();
				return;
			}
									
			FileManagement.CopyFile(parameters[0], sourceFileName, parameters[1], destinationFileName, true, false);
            FileManagement.SetAttributes(parameters[1], destinationFileName);


            MSIManagement.ReleaseMsiHandle();
		}

        /// <summary>
        /// Same as CopyFile except that the last CopyFile flag is true.
        /// </summary>
        public void CopyFileVersionCheck(int _msiHandle, string sourcePathDestinationPathSemicolonSeparated, string sourceFileName, string destinationFileName)
        {
            MSIManagement.SetMsiHandle(_msiHandle);

            string[] parameters = sourcePathDestinationPathSemicolonSeparated.Split(new char[] { ';' });

            if (parameters.Count() != 2)
            {
                MSIManagement.ReleaseMsiHandle();
                return;
            }

            FileManagement.CopyFile(parameters[0], sourceFileName, parameters[1], destinationFileName, true, true);
            FileManagement.SetAttributes(parameters[1], destinationFileName);


            MSIManagement.ReleaseMsiHandle();


        }

		/// <summary>
		/// Needs exactly "iniPath;serial". Any other count returns after releasing the handle,
		/// without logging.
		/// </summary>
		public void CheckDemoAndSetSerialNumber(int _msiHandle, string zenon6PathSerialNumberSemicolonSeparated)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string[] parameters = zenon6PathSerialNumberSemicolonSeparated.Split(new char[] { ';' });
			if (parameters.Count() != 2)
			{
				MSIManagement.ReleaseMsiHandle();
				return;
			}

			SerialManagement.CheckDemoAndSetSerialNumber(parameters[0], parameters[1]);
			
			MSIManagement.ReleaseMsiHandle();
		}

		/// <summary>
		/// If the registry read fails, folderPath stays an empty string and regasm.exe is still run
		/// with it.
		/// </summary>
		public void RegisterAssemblySilent(int _msiHandle, string pathToAssembly)
		{
			MSIManagement.SetMsiHandle(_msiHandle);

			string folderPath = "";
			string regMSBuild = @"SOFTWARE\Microsoft\MSBuild\ToolsVersions\3.5\";

			// regasm is looked up in the MSBuild 3.5 tools folder. The assembly path is quoted,
			// so a path containing spaces stays one argument.
			RegistryManagement.GetRegistryKeyValue(regMSBuild, "MSBuildToolsPath", ref folderPath);

			ServiceManagement.ExecuteCommandLine(folderPath, "regasm.exe", "\"" + pathToAssembly + "\" /silent");

			MSIManagement.ReleaseMsiHandle();			
		}


	}
}
