// Stand-in for SQL Server at the surface of its management objects (SMO): each server name keeps
// the databases attached to it for the life of the process.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        private static readonly Dictionary<string, HashSet<string>> servers = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        private readonly HashSet<string> attached;

        public Server(string name)
        {
            lock (servers)
            {
                if (!servers.TryGetValue(name, out attached))
                {
                    attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    servers[name] = attached;
                }
            }
        }

        public DatabaseCollection Databases
        {
            get { return new DatabaseCollection(attached); }
        }

        public void AttachDatabase(string name, StringCollection files)
        {
            foreach (string file in files)
            {
                if (!File.Exists(file))
                    throw new FileNotFoundException("Database file not found: " + file, file);
            }
            lock (attached)
            {
                if (!attached.Add(name))
                    throw new InvalidOperationException("Database " + name + " is attached already.");
            }
        }

        /// <summary>
        /// updateStatistics is ignored here; SMO updates the statistics before detaching when it is
        /// true.
        /// </summary>
        public void DetachDatabase(string name, bool updateStatistics)
        {
            lock (attached)
            {
                if (!attached.Remove(name))
                    throw new InvalidOperationException("Database " + name + " is not attached.");
            }
        }
    }

    public class DatabaseCollection
    {
        private readonly HashSet<string> attached;

        internal DatabaseCollection(HashSet<string> attached)
        {
            this.attached = attached;
        }

        public bool Contains(string name)
        {
            lock (attached)
            {
                return attached.Contains(name);
            }
        }
    }
}
