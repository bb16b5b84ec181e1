using System;
using System.IO;
using Microsoft.SqlServer.Management.Smo;
using Xunit;

namespace CDInstallHelper.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : InstallerTest
    {
        [Fact]
        public void CopyDirectoryWithoutSubfoldersCopiesTheTopOnlyAndLogsAMissingSource()
        {
            Write("source/a.txt", "a");
            Write("source/sub/b.txt", "b");

            Helper.CopyDirectory(Handle, In("source") + ";" + In("target"), "*.*", false);
            // A missing source is logged, not thrown, so this call returns like the first.
            Helper.CopyDirectory(Handle, In("missing") + ";" + In("other"), "*.*", true);

            Assert.True(File.Exists(In("target/a.txt")));
            Assert.False(Directory.Exists(In("target/sub")));
            Assert.Contains("ERROR: CopyDirectory", Log);
        }

        [Fact]
        public void CopyFileVersionCheckKeepsAnEqualVersionAndCopiesToAMissingTarget()
        {
            WriteVersionedFile("source/Lib.dll", "2.0.0.0");
            WriteVersionedFile("target/Lib.dll", "2.0.0.0");
            // The bytes are kept to prove an equal version leaves the target untouched.
            byte[] target = File.ReadAllBytes(In("target/Lib.dll"));

            Helper.CopyFileVersionCheck(Handle, In("source") + ";" + In("target"), "Lib.dll", "Lib.dll");
            // New.dll does not exist in the target, so it is copied without a version to compare.
            Helper.CopyFileVersionCheck(Handle, In("source") + ";" + In("target"), "Lib.dll", "New.dll");

            Assert.Equal(target, File.ReadAllBytes(In("target/Lib.dll")));
            Assert.True(File.Exists(In("target/New.dll")));
        }

        [Fact]
        public void CopyFileOfAMissingSourceLogsAnError()
        {
            Directory.CreateDirectory(In("target"));

            Helper.CopyFile(Handle, In("source") + ";" + In("target"), "app.cfg", "app.cfg");

            Assert.Contains("ERROR: CopyFile app.cfg", Log);
            Assert.False(File.Exists(In("target/app.cfg")));
        }

        [Fact]
        public void StartAndStopOfAServiceThatIsNotInstalledLogAnError()
        {
            Helper.StartService(Handle, "Missing.exe");
            Helper.StopService(Handle, "Missing.exe");

            Assert.Contains("ERROR: StartService Missing", Log);
            Assert.Contains("ERROR: StopService Missing", Log);
        }

        [Fact]
        public void CopyDemoEditorLogsWrongFieldsAndAFailedAttach()
        {
            Write("demo/Plant/SQL/Project_Data.MDF", "data");

            // Only two fields are given where three are needed. The job logs this and creates
            // nothing.
            Helper.CopyDemoEditor(Handle, In("demo") + ";" + In("projects"));
            Assert.Contains("ERROR: CopyDemoEditor Missing parameter or too many parameters", Log);
            Assert.False(Directory.Exists(In("projects")));

            // Unlike the job test, only the data file is written here, no Project_Log.LDF.
            Helper.CopyDemoEditor(Handle, "EDITOR;" + In("demo") + ";" + In("projects"));
            Assert.Contains("ERROR: AttachDatabase", Log);
            Assert.False(new Server(Environment.MachineName + "\\EDITOR").Databases.Contains("Plant"));
        }

        [Fact]
        public void CopyDemoRuntimeWithoutAWorkspaceCopiesNothing()
        {
            Write("runtime/Demo/readme.txt", "");

            Helper.CopyDemoRuntime(Handle, In("runtime/Demo") + ";" + In("target"));

            // No workspace file in the source means the target folder is never created.
            Assert.False(Directory.Exists(In("target")));
        }

        [Fact]
        public void FindEditionEditorDemoFallsBackToSupervisorAndNeedsADatabaseIni()
        {
            Write("editions/SUPERVISOR/Editor/Plant/DB.INI", "");
            Write("editions/ENERGY/Empty/readme.txt", "");

            // ENERGY/Empty exists but holds no DB.INI, so the property is left unset.
            Helper.FindEditionEditorDemo(Handle, In("editions"), "ENERGY", "Empty");
            Assert.Equal("", Property("CDPROP_SQLPROJECTPATH"));

            // ENERGY has no Editor folder, so the SUPERVISOR edition is used.
            Helper.FindEditionEditorDemo(Handle, In("editions"), "ENERGY", "Editor");
            Assert.Equal(In("editions/SUPERVISOR/Editor"), Property("CDPROP_SQLPROJECTPATH"));
        }

        [Fact]
        public void FindEditionRuntimeDemoFallsBackToSupervisorAndSetsASpaceForAnEmptyEntry()
        {
            Write("editions/SUPERVISOR/Runtime/demo.wsp6", "[GENERAL]\nCDDEF3.0=\n");

            Helper.FindEditionRuntimeDemo(Handle, In("editions"), "ENERGY", "Runtime", "GENERAL", "CDDEF3.0");

            // An empty entry is stored as one space so the property is set rather than empty.
            Assert.Equal(" ", Property("CDPROP_DEF30"));
            Assert.Equal(In("editions/SUPERVISOR/Runtime"), Property("CDPROP_RTPROJECTPATH"));
        }

        [Fact]
        public void CheckDemoAndSetSerialNumberReplacesAMalformedSerialAndKeepsALicensedOne()
        {
            // A serial with three parts instead of five counts as malformed and is replaced.
            string shortSerial = Write("short.ini", "[DEFAULT]\nSERIAL7=1.0000.2\n");
            string licensed = Write("licensed.ini", "[DEFAULT]\nSERIAL7=1.0B00.2.3.4\n");

            Helper.CheckDemoAndSetSerialNumber(Handle, shortSerial + ";9.0000.8.7.6");
            Helper.CheckDemoAndSetSerialNumber(Handle, licensed + ";9.0000.8.7.6");

            Assert.Equal(new[] { "[DEFAULT]", "SERIAL7=9.0000.8.7.6" }, File.ReadAllLines(shortSerial));
            Assert.Equal(new[] { "[DEFAULT]", "SERIAL7=1.0B00.2.3.4" }, File.ReadAllLines(licensed));
        }
    }
}
