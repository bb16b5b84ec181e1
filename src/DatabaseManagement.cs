/*
 * Attaches and detaches a SQL Server database on a named instance of the local machine through
 * SMO, using a fixed data and log file pair under the project folder. Both methods report success
 * or the exception message through MSIManagement.MessageStatus and never rethrow.
 */
using System;
using System.Reflection;
using System.Collections.Specialized;
using System.IO;
using Microsoft.SqlServer.Management.Smo;

namespace CDInstallHelper
{
    class DatabaseManagement
    {
        public static void AttachDatabase(string instance, string pathToProjects, string databaseName)
        {
            StringCollection databaseFiles = new StringCollection();
            // For pathToProjects "C:\Projects" and databaseName "Demo" this gives
            // "C:\Projects\Demo\SQL\Project_Data.MDF"; the database name also serves as the folder
            // name.
            databaseFiles.Add(Path.Combine(pathToProjects, databaseName, @"SQL\Project_Data.MDF"));
            databaseFiles.Add(Path.Combine(pathToProjects, databaseName, @"SQL\Project_Log.LDF"));

            // Machine "PC1" and instance "SQLEXPRESS" give the server name "PC1\SQLEXPRESS".
            Server server = new Server(System.Environment.MachineName + "\\" + instance);
            try
            {

                server.AttachDatabase(databaseName, databaseFiles);
                MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, databaseName);

            }
            catch (Exception e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, e.Message);
            }
        }

        public static void DetachDatabase(string instance, string pathToProjects, string databaseName)
        {
            StringCollection databaseFiles = new StringCollection();
            databaseFiles.Add(Path.Combine(pathToProjects, databaseName, @"SQL\Project_Data.MDF"));
            databaseFiles.Add(Path.Combine(pathToProjects, databaseName, @"SQL\Project_Log.LDF"));

            Server server = new Server(System.Environment.MachineName + "\\" + instance);
            try
            {
                // A database that is not on the server is skipped with no message at all.
                if (server.Databases.Contains(databaseName))
                {
                    // True asks SMO to update statistics before detaching.
                    server.DetachDatabase(databaseName, true);
                    MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, databaseName);
                }
            }
            catch (Exception e)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, e.Message);
            }
        }
    }
}
