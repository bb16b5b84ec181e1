// Stand-in for System.ServiceProcess, the Windows service control manager. Its table is the
// folder named by SERVICES_DIR (the temp folder's services/ when unset): one file per installed
// service, named as the service and holding its status.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public string DisplayName
        {
            get { return Path.GetFileName(TableEntry); }
        }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(TableEntry).Trim()); }
        }

        private string TableEntry
        {
            get
            {
                string entry = Path.Combine(Table, ServiceName);
                if (!File.Exists(entry))
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return entry;
            }
        }

        private static string Table
        {
            get { return Environment.GetEnvironmentVariable("SERVICES_DIR") ?? Path.Combine(Path.GetTempPath(), "services"); }
        }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(Table))
                return new ServiceController[0];
            return Directory.GetFiles(Table).Select(f => new ServiceController(Path.GetFileName(f))).ToArray();
        }

        /// <summary>
        /// The status becomes Running at once, even when already running; the real controller only
        /// requests a start and throws InvalidOperationException for a service already running.
        /// </summary>
        public void Start()
        {
            SetStatus(ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            SetStatus(ServiceControllerStatus.Stopped);
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            File.WriteAllText(TableEntry, status.ToString());
        }

        /// <summary>
        /// The status is read from the table each time, so there is no cache to refresh.
        /// </summary>
        public void Refresh()
        {
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(100);
            }
        }
    }
}
