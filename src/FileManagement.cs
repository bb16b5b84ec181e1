using System;
using System.Timers;

using System.IO;
using InstallShield.Interop;

using System.Reflection;
using System.Diagnostics;

using System.ServiceProcess;



namespace CDInstallHelper
{

    class FileManagement
    {

        /// <summary>
        /// Description: Prüft ob Servicefile existiert
        /// </summary>
        /// <param name="servicePath">Directory Path, wo der Service installiert werden soll</param>
        /// <param name="serviceName">Dateiname des Service</param>
        /// <returns>File ist vorhanden = true, sonst false</returns>
        public static bool DoesServiceExists(string servicePath, string serviceName)
        {
            // The two strings are joined without a separator, so servicePath must end with a
            // backslash.
            if (File.Exists(servicePath + serviceName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Description: Description Text aus dem Fileheader holen und die FileVersion dazu hängen
        /// </summary>
        /// <param name="servicePath">Directory Path, wo der Service installiert werden soll</param>
        /// <param name="serviceName">Dateiname des Service</param>
        /// <returns>DescriptionText mit der Service Version</returns>
        public static string GetServiceDescriptionWithFileVersion(string servicePath, string serviceName)
        {
            //Get File Version from service
            FileVersionInfo fileVersionService = FileVersionInfo.GetVersionInfo(Path.Combine(servicePath, serviceName));
            string fileDescription = fileVersionService.FileDescription;
            // A missing, empty or blank description falls back to the file name.
            if (string.IsNullOrWhiteSpace(fileDescription))
                fileDescription = Path.GetFileNameWithoutExtension(fileVersionService.FileName);

            //Set Description Text
            return fileDescription + " - " + fileVersionService.FileMajorPart + "." + fileVersionService.FileMinorPart.ToString("00") + "." + fileVersionService.FileBuildPart;

        }



        /// <summary>
        /// Description: Kopiert alle Files einer Datei Extention. Man kann angeben, ob auch rekursiv kopiert wird
        /// </summary>
        /// <param name="sourceDirectory">Source Directory</param>
        /// <param name="destDirectory">Destination Directory</param>
        /// <param name="fileExtention">File Extention(*.Extention)</param>
        /// <param name="searchAllSubDirectories">Searches also SubDirectories</param>

        public static void CopyDirectory(string sourceDirectory, string destDirectory, string fileExtention, bool searchAllSubDirectories)
        {
            // Errors are logged, and the caller goes on.
            try
            {
                
                if (sourceDirectory == null)
                    throw new ArgumentNullException(sourceDirectory);

                if (destDirectory == null)
                    throw new ArgumentNullException(destDirectory);

                DirectoryInfo source = new DirectoryInfo(sourceDirectory);
                DirectoryInfo dest = new DirectoryInfo(destDirectory);

                SearchOption searchOption;

                if (searchAllSubDirectories)
                    searchOption = SearchOption.AllDirectories;
                else
                    searchOption = SearchOption.TopDirectoryOnly;

                // Target paths are found by plain text replacement of sourceDirectory. The
                // replacement is case-sensitive and hits every occurrence, so sourceDirectory must
                // match the spelling that DirectoryInfo returns.
                foreach (FileInfo file in source.GetFiles(fileExtention, searchOption))
                {
                    //Create Directory if not exists
                    if (!Directory.Exists(file.DirectoryName.Replace(sourceDirectory, destDirectory)))
                        Directory.CreateDirectory(file.DirectoryName.Replace(sourceDirectory, destDirectory));

                    //Set Permissions
                    if (File.Exists(file.FullName.Replace(sourceDirectory, destDirectory)))
                        File.SetAttributes(file.FullName.Replace(sourceDirectory, destDirectory), FileAttributes.Normal);

                    //Copy File
                    File.Copy(file.FullName, file.FullName.Replace(sourceDirectory, destDirectory), true);

                    //Set Permissions
                    File.SetAttributes(file.FullName.Replace(sourceDirectory, destDirectory), FileAttributes.Normal);
                }

                MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, source + " -> " + dest);
            }
            catch (ArgumentNullException e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, e.Message);
            }

            catch (DirectoryNotFoundException e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, e.Message);
            }
            catch (Exception e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, e.Message);
            }

        }

        /// <summary>
        /// Description: Löscht ein Directory
        /// </summary>
        /// <param name="deleteDirectory">Directory, was zu Löschen ist</param>
        /// <param name="deleteAllSubDirectories">Alle SubDirectories</param>

        public static void RemoveDirectory(string deleteDirectory, bool deleteAllSubDirectories)
        {
            try
            {
                if (deleteDirectory == null)
                    throw new ArgumentNullException(deleteDirectory);

                DirectoryInfo deleteDirectoryInfo = new DirectoryInfo(deleteDirectory);
                // A missing directory is turned into an error message instead of being treated as
                // already removed.
                if (!deleteDirectoryInfo.Exists)
                    throw new DirectoryNotFoundException(deleteDirectoryInfo.FullName);
                // When deleteAllSubDirectories is false, a non-empty directory throws. This is
                // reported by the general catch.
                deleteDirectoryInfo.Delete(deleteAllSubDirectories);
                MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, deleteDirectoryInfo.FullName);
            }
            catch (ArgumentNullException e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, "Function with nullParameter:", e.Message);
            }
            catch (DirectoryNotFoundException e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, "Directory doesnt exists:", e.Message);
            }
            catch (Exception e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, "Unable to delete Directory:", e.Message);
            }
        }

        /// <summary>
        /// Description: Beendet programme die noch im Hintergrund laufen
        /// </summary>
        /// <param name="processName">Prozessname des zu beendenden Hintergundprozesses </param>
        /// <returns></returns>
        public static bool FindAndKillProcess(string processName)
        {
            try
            {

                MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, processName);

                // Every process whose name starts with processName is killed. The match is a
                // prefix match, so "app" also matches "application".
                bool killed = false;
                foreach (Process clsProcess in Process.GetProcesses())
                {
                    if (clsProcess.ProcessName.StartsWith(processName, StringComparison.OrdinalIgnoreCase))
                    {
                        clsProcess.Kill();
                        MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, processName);
                        killed = true;
                    }
                }
                if (killed)
                    return true;

                //Prozess nicht gefunden, ist auch i.O.
                MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, "Process not running!", processName);
                // Returns false both when no process was found and when killing failed, so callers
                // cannot tell the two apart.
                return false;
               
            }
            catch (Exception e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, "Process terminating fails:", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Description: Kopiert die Hilfedateien einer Sprache
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        /// <param name="language"></param>
        /// <param name="copyAllLanguageFiles">Alle CHM und PDF Dateien, sonst nur main.chm</param>
        public static void CopyHelpFiles(string sourcePath, string targetPath, string language, bool copyAllLanguageFiles)
        {

            // Help files for the language live in the subfolder named language, on both the source
            // and the target side.
            if (copyAllLanguageFiles)
            {
                FileManagement.CopyDirectory(Path.Combine(sourcePath, language)
                    , Path.Combine(targetPath, language)
                    , "*.chm", true);

                FileManagement.CopyDirectory(Path.Combine(sourcePath, language)
                    , Path.Combine(targetPath, language)
                    , "*.pdf", true);
            }
            else
            {
                //Copy only CHM File 
                FileManagement.CopyDirectory(Path.Combine(sourcePath, language)
                                             , Path.Combine(targetPath, language)
                                             , "main.chm", false);
            }

        }


        public static void CopyFile(string sourcePath, string sourceFileName, string targetPath, string targetFileName, bool overWrite, bool versionCheck)
        {

            try
            {
                FileInfo targetFileInfo = new FileInfo(Path.Combine(targetPath, targetFileName));


                // Without a version check, or when the target is missing, the copy follows
                // overWrite alone. With overWrite false, an existing target makes File.Copy throw,
                // and that is logged as an error.
                if ( versionCheck == true && targetFileInfo.Exists == true )
                {
                    FileInfo sourceFileInfo = new FileInfo(Path.Combine(sourcePath, sourceFileName));
                    FileVersionInfo fileVersionSource = FileVersionInfo.GetVersionInfo(sourceFileInfo.FullName);
                    FileVersionInfo fileVersionTarget = FileVersionInfo.GetVersionInfo(targetFileInfo.FullName);

                    Version source = new Version(string.Format("{0}.{1}.{2}.{3}",
                                        fileVersionSource.FileMajorPart,
                                        fileVersionSource.FileMinorPart,
                                        fileVersionSource.FileBuildPart,
                                        fileVersionSource.FilePrivatePart));
                    Version target = new Version(string.Format("{0}.{1}.{2}.{3}",
                                        fileVersionTarget.FileMajorPart,
                                        fileVersionTarget.FileMinorPart,
                                        fileVersionTarget.FileBuildPart,
                                        fileVersionTarget.FilePrivatePart));

                    //Nur kopieren, wenn die Quelle eine höhere Version hat
                    if (source > target)
                        File.Copy(Path.Combine(sourcePath, sourceFileName), Path.Combine(targetPath, targetFileName), overWrite);
                } else {
                    File.Copy(Path.Combine(sourcePath, sourceFileName), Path.Combine(targetPath, targetFileName), overWrite);
                    }

                MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, targetFileName);



            }
            catch (Exception e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, sourceFileName, e.Message);

            }
        }


        public static void SetAttributes(string targetPath, string targetFileName)
        {
            try
            {
                // Clears read-only and all other attributes on the installed file.
                File.SetAttributes(Path.Combine(targetPath, targetFileName), FileAttributes.Normal);
                

                MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, targetFileName);

            }
            catch (Exception e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, targetFileName, e.Message);

            }
        }
    }
}
