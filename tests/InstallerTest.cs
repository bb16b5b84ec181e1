using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using CDInstallHelper;
using InstallShield.Interop;
using Microsoft.Win32;
using Xunit;

// The custom actions share one static session handle, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CDInstallHelper.Tests
{
    /// <summary>
    /// Each test works in a temp folder of its own, with its own session handle and service table,
    /// and reads the installer log from standard output.
    /// </summary>
    public abstract class InstallerTest : IDisposable
    {
        private static int lastHandle;

        protected readonly int Handle = Interlocked.Increment(ref lastHandle);
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "cdinstallhelper-" + Guid.NewGuid().ToString("N"));
        protected readonly InstallHelper Helper = new InstallHelper();
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter standardOutput = Console.Out;

        protected InstallerTest()
        {
            Directory.CreateDirectory(In("services"));
            Environment.SetEnvironmentVariable("SERVICES_DIR", In("services"));
            Console.SetOut(log);
        }

        protected string Log
        {
            get { return log.ToString(); }
        }

        protected string In(string relativePath)
        {
            return Path.Combine(Folder, relativePath);
        }

        protected string Write(string relativePath, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(In(relativePath)));
            File.WriteAllText(In(relativePath), text);
            return In(relativePath);
        }

        protected string Property(string name)
        {
            return Msi.CustomActionHandle(Handle).GetProperty(name);
        }

        /// <summary>
        /// A tool that records its arguments, separated by '|', in its own name plus ".args" and,
        /// called with -Service or -UnregSrv, registers or unregisters itself in the service table.
        /// </summary>
        protected string WriteTool(string relativePath)
        {
            string path = Write(relativePath, "#!/bin/sh\nIFS='|'\necho \"$*\" >> \"$0.args\"\nname=$(basename \"$0\")\ncase \"$1\" in\n"
                + "-Service) echo Stopped > \"$SERVICES_DIR/${name%.*}\" ;;\n-UnregSrv) rm -f \"$SERVICES_DIR/${name%.*}\" ;;\nesac\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        protected string[] ToolArguments(string relativePath)
        {
            return File.ReadAllLines(In(relativePath + ".args"));
        }

        protected void WriteVersionedFile(string relativePath, string version)
        {
            string folder = Path.GetDirectoryName(In(relativePath)), fileName = Path.GetFileName(relativePath);
            Directory.CreateDirectory(folder);
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(
                new AssemblyName(Path.GetFileNameWithoutExtension(fileName)) { Version = new Version(version) }, AssemblyBuilderAccess.Save, folder);
            builder.DefineDynamicModule(fileName, fileName);
            builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { version }));
            builder.DefineVersionInfoResource();
            builder.Save(fileName);
        }

        /// <summary>
        /// Writes below HKEY_LOCAL_MACHINE, which Mono keeps in the folder that MONO_REGISTRY_PATH
        /// names; without it the machine's own registry would be changed. Mono caches a key under
        /// the spelling it was opened with, so the key is spelt as the code reading it spells it.
        /// </summary>
        protected void SetRegistryValue(string key, string name, string value)
        {
            Assert.NotNull(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));
            using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(key))
            {
                registryKey.SetValue(name, value);
            }
        }

        protected string ServiceStatus(string name)
        {
            string entry = In(Path.Combine("services", name));
            return File.Exists(entry) ? File.ReadAllText(entry).Trim() : null;
        }

        protected void InstallService(string name, string status)
        {
            File.WriteAllText(In(Path.Combine("services", name)), status);
        }

        public void Dispose()
        {
            Console.SetOut(standardOutput);
            Directory.Delete(Folder, true);
        }
    }
}
