using System;
using System.Diagnostics;
using System.IO;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.Win32;
using Xunit;

namespace CDInstallHelper.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, each through InstallHelper as the installer calls it.
    /// </summary>
    public class JobTests : InstallerTest
    {
        [Fact]
        public void CopyDirectoryCopiesMatchingFilesWithSubfolders()
        {
            Write("source/a.txt", "a");
            Write("source/sub/b.txt", "b");
            Write("source/c.log", "c");

            // Both folders go in one field split at ';'. The last argument takes subfolders along,
            // and c.log stays behind because it does not match *.txt.
            Helper.CopyDirectory(Handle, In("source") + ";" + In("target"), "*.txt", true);

            Assert.Equal("b", File.ReadAllText(In("target/sub/b.txt")));
            Assert.True(File.Exists(In("target/a.txt")));
            Assert.False(File.Exists(In("target/c.log")));
        }

        [Fact]
        public void CopyFileCopiesAndClearsTheAttributes()
        {
            File.SetAttributes(Write("source/app.cfg", "settings"), FileAttributes.ReadOnly);
            Directory.CreateDirectory(In("target"));

            Helper.CopyFile(Handle, In("source") + ";" + In("target"), "app.cfg", "copy.cfg");

            Assert.Equal("settings", File.ReadAllText(In("target/copy.cfg")));
            // Archive is masked because the copy may carry it. The ReadOnly flag set on the source
            // must not reach the copy.
            Assert.Equal(FileAttributes.Normal, File.GetAttributes(In("target/copy.cfg")) & ~FileAttributes.Archive);
        }

        [Fact]
        public void CopyFileVersionCheckReplacesALowerVersion()
        {
            WriteVersionedFile("source/Lib.dll", "2.1.0.0");
            WriteVersionedFile("target/Lib.dll", "2.0.5.0");

            Helper.CopyFileVersionCheck(Handle, In("source") + ";" + In("target"), "Lib.dll", "Lib.dll");

            Assert.Equal("2.1.0.0", FileVersionInfo.GetVersionInfo(In("target/Lib.dll")).FileVersion);
        }

        [Fact]
        public void CopyHelpLanguagesCopiesEachLanguageWithEnglishAsFallback()
        {
            Write("help/ENGLISH/main.chm", "english");
            Write("help/GERMAN/main.chm", "german");
            Write("help/GERMAN/manual.pdf", "german manual");
            Write("help/ITALIAN/main.chm", "italian");
            Write("help/ITALIAN/manual.pdf", "italian manual");
            Directory.CreateDirectory(In("installed/GERMAN"));
            Directory.CreateDirectory(In("installed/FRENCH"));
            Directory.CreateDirectory(In("installed/ITALIAN"));
            Write("installed/RUSSIAN/main.chm", "in use");

            // A help file in use is logged, and the other languages are copied all the same.
            using (new FileStream(In("installed/RUSSIAN/main.chm"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // The third field, 1031, picks GERMAN as the setup language. It alone gets every
                // file, as the ITALIAN and FRENCH checks below show.
                Helper.CopyHelpLanguages(Handle, In("help") + ";" + In("installed") + ";1031");
            }

            Assert.Equal("german", File.ReadAllText(In("installed/GERMAN/main.chm")));
            Assert.True(File.Exists(In("installed/GERMAN/manual.pdf")));
            // FRENCH has no folder under help, so it gets the ENGLISH file.
            Assert.Equal("english", File.ReadAllText(In("installed/FRENCH/main.chm")));
            // Another language gets its main help only.
            Assert.True(File.Exists(In("installed/ITALIAN/main.chm")));
            Assert.False(File.Exists(In("installed/ITALIAN/manual.pdf")));
            // This error comes from the RUSSIAN file held open above.
            Assert.Contains("ERROR: CopyDirectory", Log);
        }

        [Fact]
        public void StartServiceStartsAStoppedService()
        {
            InstallService("Srv", "Stopped");

            // The service is found by the file name without ".exe", here Srv.
            Helper.StartService(Handle, "Srv.exe");

            Assert.Equal("Running", ServiceStatus("Srv"));
        }

        [Fact]
        public void StopServiceStopsARunningService()
        {
            InstallService("Srv", "Running");

            Helper.StopService(Handle, "Srv.exe");

            Assert.Equal("Stopped", ServiceStatus("Srv"));
        }

        [Fact]
        public void ExecuteCommandLineRunsTheToolWithItsArguments()
        {
            WriteTool("tools/tool.exe");

            Helper.ExecuteCommandLine(Handle, In("tools"), "tool.exe", "-a b");

            // One entry per run. The two words of "-a b" arrive as separate arguments, joined here
            // with '|'.
            Assert.Equal(new[] { "-a|b" }, ToolArguments("tools/tool.exe"));
        }

        [Fact]
        public void ExecuteVSTASetupDeletesTheHostKeyAndRunsTheToolsFromTheRegistry()
        {
            WriteTool("vsta/vsta.exe");
            WriteTool("msbuild/addinutil.exe");
            SetRegistryValue(@"SOFTWARE\Microsoft\VSTA\9.0\", "InstallDir", In("vsta"));
            SetRegistryValue(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\3.5\", "MSBuildToolsPath", In("msbuild"));

            Helper.ExecuteVSTASetup(Handle);
            // The setup names its host; a key left for that host goes before the next setup.
            string hostKey = @"SOFTWARE\Microsoft\VSTAHost\" + ToolArguments("vsta/vsta.exe")[0].Split('|')[1] + @"\9.0";
            // The key is closed at once so no handle is open when the setup deletes it.
            Registry.LocalMachine.CreateSubKey(hostKey).Close();
            Helper.ExecuteVSTASetup(Handle);

            Assert.Null(Registry.LocalMachine.OpenSubKey(hostKey));
            // Entry 1 is the second run, which must again pass /setup.
            Assert.EndsWith("/setup", ToolArguments("vsta/vsta.exe")[1]);
            Assert.EndsWith("-Rebuild", ToolArguments("msbuild/addinutil.exe")[1]);
        }

        [Fact]
        public void TerminateProcessesEndsARunningProcess()
        {
            // A random name keeps TerminateProcesses from ending any other process on the machine.
            string name = "cdih" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The process takes its name from the copied file, so sleep runs under the random
            // name. This test needs /bin/sleep.
            File.Copy("/bin/sleep", In(name));
            Process.Start("chmod", "+x " + In(name)).WaitForExit();
            // Sleeping 60 seconds means the process can only exit within the 10-second wait below
            // if it was ended.
            Process process = Process.Start(new ProcessStartInfo(In(name), "60") { UseShellExecute = false });

            Helper.TerminateProcesses(Handle, name);

            Assert.True(process.WaitForExit(10000));
        }

        [Fact]
        public void CopyDemoEditorCopiesTheProjectsAndAttachesTheirDatabases()
        {
            Write("demo/Plant/SQL/Project_Data.MDF", "data");
            Write("demo/Plant/SQL/Project_Log.LDF", "log");
            // The first field of the job, EDITOR, is the instance on this machine.
            Server server = new Server(Environment.MachineName + "\\EDITOR");

            Helper.CopyDemoEditor(Handle, "EDITOR;" + In("demo") + ";" + In("projects"));
            Assert.True(server.Databases.Contains("Plant"));
            // A second copy detaches the database, overwrites its files and attaches it again.
            Helper.CopyEditorDemo(Handle, "EDITOR;" + In("demo") + ";" + In("projects"), "");

            Assert.True(server.Databases.Contains("Plant"));
            Assert.Equal("data", File.ReadAllText(In("projects/Plant/SQL/Project_Data.MDF")));
            Assert.DoesNotContain("ERROR", Log);
            // The stub keeps attached databases for the whole test process. Plant is detached so
            // later tests on EDITOR find it detached.
            server.DetachDatabase("Plant", false);
        }

        [Fact]
        public void CopyDemoRuntimeAndCopyRuntimeDemoCopyTheWorkspaceFolder()
        {
            // CopyDemoRuntime takes the workspace folder, CopyRuntimeDemo the workspace file. Both
            // must land its folder's content.
            string workspace = Write("runtime/Demo/demo.wsp6", "[GENERAL]");

            Helper.CopyDemoRuntime(Handle, In("runtime/Demo") + ";" + In("first"));
            Helper.CopyRuntimeDemo(Handle, workspace + ";" + In("second"), "");

            Assert.True(File.Exists(In("first/demo.wsp6")));
            Assert.True(File.Exists(In("second/demo.wsp6")));
        }

        [Fact]
        public void FindEditionRuntimeDemoSetsTheWorkspaceProperties()
        {
            // CRLF endings here and LF with spaces around '=' in GetCDPROPS below must read alike.
            Write("editions/ENERGY/Runtime/demo.wsp6", "[GENERAL]\r\nCDDEF3.0=7.60\r\n");

            Helper.FindEditionRuntimeDemo(Handle, In("editions"), "ENERGY", "Runtime", "GENERAL", "CDDEF3.0");

            Assert.Equal("7.60", Property("CDPROP_DEF30"));
            Assert.Equal("demo.wsp6", Property("CDPROP_WSP6"));
            Assert.Equal(In("editions/ENERGY/Runtime"), Property("CDPROP_RTPROJECTPATH"));
        }

        [Fact]
        public void FindEditionEditorDemoSetsTheProjectPath()
        {
            // DB.INI may be empty; the empty-folder case in RuleTests shows that without it the
            // path stays unset.
            Write("editions/ENERGY/Editor/Plant/DB.INI", "");

            Helper.FindEditionEditorDemo(Handle, In("editions"), "ENERGY", "Editor");

            Assert.Equal(In("editions/ENERGY/Editor"), Property("CDPROP_SQLPROJECTPATH"));
        }

        [Fact]
        public void GetCDPROPSReadsTheWorkspaceVersion()
        {
            Write("workspace/plant.wsp6", "[GENERAL]\nCDDEF3.0 = 8.00\n");

            Helper.GetCDPROPS(Handle, In("workspace"), "GENERAL", "CDDEF3.0");

            Assert.Equal("8.00", Property("CDPROP_DEF30"));
            Assert.Equal("plant.wsp6", Property("CDPROP_WSP6"));
        }

        [Fact]
        public void UpdateCommon64FilesReplacesTheFileAndRestartsTheService()
        {
            // This variable is process-wide and names the 64-bit common folder. "Shared" in the
            // second field is the folder under it.
            Environment.SetEnvironmentVariable("CommonProgramW6432", In("common64"));
            WriteTool("update/Srv.exe");
            InstallService("Srv", "Running");

            Helper.UpdateCommon64Files(Handle, In("update") + ";Shared", "Srv.exe", true);

            // The old file is unregistered before the new one is registered as a service, in this
            // order.
            Assert.Equal(new[] { "-UnregSrv", "-Service" }, ToolArguments("common64/Shared/Srv.exe"));
            Assert.Equal("Running", ServiceStatus("Srv"));
        }

        [Fact]
        public void CheckDemoAndSetSerialNumberReplacesADemoSerial()
        {
            // Only the SERIAL7 under [DEFAULT] may change. The same key under [PATHS], the blank
            // line and the later section keep their place.
            string ini = Write("project.ini", "[PATHS]\nSERIAL7=keep\n[DEFAULT]\nLANGUAGE=1031\nSERIAL7=11.0400.22.33.44\n\n[OTHER]\nA=1\n");

            Helper.CheckDemoAndSetSerialNumber(Handle, ini + ";11.0000.22.33.45");

            Assert.Equal(new[] { "[PATHS]", "SERIAL7=keep", "[DEFAULT]", "LANGUAGE=1031", "SERIAL7=11.0000.22.33.45", "", "[OTHER]", "A=1" }, File.ReadAllLines(ini));
        }

        [Fact]
        public void RegisterAssemblySilentRunsRegasmFromTheToolsPath()
        {
            WriteTool("msbuild/regasm.exe");
            SetRegistryValue(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions\3.5\", "MSBuildToolsPath", In("msbuild"));

            // The space in the path must not split it; it reaches regasm as one argument before
            // /silent.
            Helper.RegisterAssemblySilent(Handle, "/opt/my app/Addin.dll");

            Assert.Equal(new[] { "/opt/my app/Addin.dll|/silent" }, ToolArguments("msbuild/regasm.exe"));
        }
    }
}
