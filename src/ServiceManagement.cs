/*
 * Controls Windows services by name and registers executables that install themselves when run
 * with a command-line switch. IsServiceInstalled, StopService and StartService work through the
 * Service Control Manager; RegisterService and RegisterAndAddToFirewallService first confirm the
 * executable exists, run it with -UnregSrv when a service named after the file without its
 * extension is already installed, then run it with -Service, or -RegSrv for COM, through
 * ExecuteCommandLine. Firewall work is handed to FirewallManagement. Results go to
 * MSIManagement.MessageStatus, and StopService, StartService and ExecuteCommandLine turn the
 * failures they catch into a false return.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace CDInstallHelper
{
    class ServiceManagement
    {

        /// <summary>
        /// Enumerates every installed service and matches ServiceName case-insensitively instead of
        /// constructing a ServiceController, whose constructor accepts an unknown name without
        /// failing; a null or unmatched name gives false.
        /// </summary>
        public static bool IsServiceInstalled(string serviceName)
        {

            ServiceController[] services = System.ServiceProcess.ServiceController.GetServices();

            ServiceController service = services.FirstOrDefault(s => String.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));

            if (service != null)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, "Service exists", serviceName);
                return true;
            }
            else
            {
                MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, "Service doesnt exists", serviceName);
                return false;
            }

        }

        /// <summary>
        /// Has no exception handling: for a service that does not exist, reading Status throws
        /// InvalidOperationException to the caller.
        /// </summary>
        public static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            ServiceController serviceController = new ServiceController(serviceName);
            // Name and status are joined without a separator, so "MySvc" in state Running logs as
            // "MySvcRunning"; the controller caches the status, so this read and the returned one
            // agree.
            MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, serviceName + serviceController.Status);  
            return serviceController.Status;

        }


        /// <summary>
        /// Acts only when the service is Running; any other state, including StopPending or Paused,
        /// returns true without stopping or waiting.
        /// </summary>
        public static bool StopService(string serviceName)
        {
            try
            {
                ServiceController serviceController = new ServiceController(serviceName);
                MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, String.Format("Service {0} is {1}", serviceController.DisplayName, serviceController.Status));
                if (serviceController.Status.Equals(ServiceControllerStatus.Running))
                {
                    serviceController.Stop();
                    serviceController.Refresh();
                    // WaitForStatus throws System.ServiceProcess.TimeoutException after 10
                    // seconds, which is logged as an error below.
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                    // Status is cached between Refresh calls, so it is re-read before the
                    // comparison below.
                    serviceController.Refresh();

                    // Reaching the else branch needs the state to change after the wait returned,
                    // since a wait that runs out throws instead of returning.
                    if (serviceController.Status.Equals(ServiceControllerStatus.Stopped))
                    {
                        MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, serviceName);
                        return true;
                    }
                    else
                    {
                        MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, serviceName);
                        return false;
                    }
                }
                return true;
            }
            catch (System.InvalidOperationException)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name,serviceName);
                return false;
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, serviceName);
                return false;
            }
        }


        /// <summary>
        /// Mirrors StopService: only a Stopped service is started, and any other state, such as
        /// Paused or StartPending, returns true unchanged.
        /// </summary>
        public static bool StartService(string serviceName)
        {
            try
            {
                ServiceController serviceController = new ServiceController(serviceName);
                MSIManagement.MessageStatus(MESSAGETYPE.INFO, MethodBase.GetCurrentMethod().Name, String.Format("Service {0} is {1}", serviceController.DisplayName, serviceController.Status));

                if (serviceController != null)
                    if (serviceController.Status.Equals(ServiceControllerStatus.Stopped))
                    {
                        serviceController.Start();
                        serviceController.Refresh();
                        // Same 10 second limit as StopService; a slow service that times out
                        // is logged as an error.
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
                        serviceController.Refresh();

                        if (serviceController.Status.Equals(ServiceControllerStatus.Running))
                        {
                            MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, serviceName);
                            return true;
                        }
                        else
                        {
                            MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, serviceName);
                            return false;
                        }
                    }
                return true;
            }
            catch (System.InvalidOperationException)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, serviceName);
                return false;
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, serviceName);
                return false;
            }
        }


        /// <summary>
        /// Runs servicePath\serviceName with the given switch and waits for it to exit; true means
        /// that it launched and finished with exit code 0.
        /// </summary>
        public static bool ExecuteCommandLine(string servicePath, string serviceName, string commandLineArgument)
        {
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                // Path.Combine returns serviceName alone when it is a rooted path, ignoring
                // servicePath.
                processInfo.FileName = Path.Combine(servicePath,serviceName);

                processInfo.Arguments = commandLineArgument;
                // Standard error is redirected and read to its end before the wait, so a child
                // writing a lot to it cannot block before exit.
                processInfo.RedirectStandardError = true;
                processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processInfo.CreateNoWindow = true;
                // Redirecting standard error requires UseShellExecute to be false, so the process
                // is started directly rather than through the shell.
                processInfo.UseShellExecute = false;

                Process process = Process.Start(processInfo);
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                // The exit code is captured before Close, which releases the process handle and
                // leaves ExitCode unreadable afterwards.
                bool succeeded = process.ExitCode == 0;
                process.Close();
                MSIManagement.MessageStatus(succeeded ? MESSAGETYPE.SUCCESS : MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, processInfo.FileName + " " + processInfo.Arguments);
                return succeeded;
            }
            catch
            {
                // Any exception, such as Process.Start failing on a missing executable, is
                // reported with the file name only and turned into false.
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, serviceName);
                return false;
            }

        }

        /// <summary>
        /// The installed check uses the file name without extension, so "Agent.exe" looks for a
        /// service "Agent"; the unregister result is ignored, and the firewall step runs whether or
        /// not registration succeeded.
        /// </summary>
        public static void RegisterAndAddToFirewallService(string servicePath, string serviceName, bool IsCOM)
        {
            if (File.Exists(Path.Combine(servicePath, serviceName)))
            {
                if (IsServiceInstalled(Path.GetFileNameWithoutExtension(serviceName)))
                    ExecuteCommandLine(servicePath,serviceName, "-UnregSrv");


                // IsCOM picks the registration switch: -Service when false, -RegSrv when true.
                if (!IsCOM)
                {
                    if (ExecuteCommandLine(servicePath,serviceName, "-Service"))
                        MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, "Service registered:", serviceName);

                }
                else
                {
                    if (ExecuteCommandLine(servicePath, serviceName, "-RegSrv"))
                        MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, "COM registered:", serviceName);
                }


                // Runs after registration regardless of its outcome; a failed authorization
                // produces no message here.
                if (FirewallManagement.AuthorizeProgram(servicePath, serviceName))
                    MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, "Service added to Firewall:", serviceName);
            }
            else
            {
                // With the executable missing, only an error is reported; nothing is registered
                // and the firewall is left unchanged.
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, serviceName);
            }

        }

        /// <summary>
        /// Does nothing and reports nothing when the file is missing, and the authorization result
        /// is discarded.
        /// </summary>
        public static void AddToFirewallService(string servicePath, string serviceName)
        {
            if (File.Exists(Path.Combine(servicePath, serviceName)))
            {
                FirewallManagement.AuthorizeProgram(servicePath, serviceName);

            }
        }

        /// <summary>
        /// Has no existence check, so the firewall entry can be removed even after the executable
        /// is gone.
        /// </summary>
        public static void RemoveFromFirewallService(string servicePath, string serviceName)
        {
            FirewallManagement.RemoveAuthorizedApplication(servicePath, serviceName);
        }

        /// <summary>
        /// Same steps as RegisterAndAddToFirewallService with IsCOM false, but without the firewall
        /// authorization.
        /// </summary>
        public static void RegisterService(string servicePath, string serviceName)
        {
            if (File.Exists(Path.Combine(servicePath, serviceName)))
            {
                if (IsServiceInstalled(Path.GetFileNameWithoutExtension(serviceName)))
                    ExecuteCommandLine(servicePath,serviceName, "-UnregSrv");

                if (ExecuteCommandLine(servicePath, serviceName, "-Service"))
                    MSIManagement.MessageStatus(MESSAGETYPE.SUCCESS, MethodBase.GetCurrentMethod().Name, "Service registered:", serviceName);

            }
            else
            {
                MSIManagement.MessageStatus(MESSAGETYPE.ERROR, MethodBase.GetCurrentMethod().Name, serviceName);
            }
        }

    }
}
