// Stand-in for InstallShield.Interop, the installer's managed custom-action host: a Windows
// Installer session that keeps its properties per handle for the life of the process and writes
// its log messages to standard output.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace InstallShield.Interop
{
    public static class Msi
    {
        private static readonly Dictionary<int, Dictionary<string, string>> sessions = new Dictionary<int, Dictionary<string, string>>();

        public enum InstallMessage
        {
            Info = 0x04000000
        }

        public static Install CustomActionHandle(int handle)
        {
            lock (sessions)
            {
                Dictionary<string, string> properties;
                if (!sessions.TryGetValue(handle, out properties))
                {
                    properties = new Dictionary<string, string>();
                    sessions[handle] = properties;
                }
                return new Install(properties);
            }
        }

        public class Install : IDisposable
        {
            private readonly Dictionary<string, string> properties;

            internal Install(Dictionary<string, string> properties)
            {
                this.properties = properties;
            }

            public string GetProperty(string name)
            {
                lock (properties)
                {
                    string value;
                    return properties.TryGetValue(name, out value) ? value : "";
                }
            }

            public void SetProperty(string name, string value)
            {
                lock (properties)
                {
                    properties[name] = value;
                }
            }

            /// <summary>
            /// Field 0 of the record is the template; each [n] in it is replaced by field n.
            /// </summary>
            public void ProcessMessage(InstallMessage type, Record record)
            {
                // The message type is ignored here and the text goes to standard output; Windows
                // Installer writes an Info message to its log.
                Console.WriteLine(Regex.Replace(record.GetString(0), @"\[(\d+)\]", m => record.GetString(int.Parse(m.Groups[1].Value))));
            }

            public void Dispose()
            {
            }
        }

        public class Record : IDisposable
        {
            private readonly string[] fields;

            public Record(int fieldCount)
            {
                fields = new string[fieldCount + 1];
            }

            public void SetString(int field, string value)
            {
                fields[field] = value;
            }

            internal string GetString(int field)
            {
                return field < fields.Length ? fields[field] ?? "" : "";
            }

            public void Dispose()
            {
            }
        }
    }
}
