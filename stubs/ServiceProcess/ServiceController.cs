/*
 * Stand-in for the Service Control Manager (System.ServiceProcess) on machines without Windows.
 * A service exists while HKLM\SYSTEM\CurrentControlSet\Services\<name> exists; its status is kept
 * there in the value Status, and every custom command it is sent is appended to the value
 * CustomCommands. Mono keeps HKLM in the folder that MONO_REGISTRY_PATH names. Only the members
 * the launcher calls are here.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;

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

    public class ServiceController
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";

        public ServiceController()
        {
            MachineName = ".";
        }

        public ServiceController(string name) : this()
        {
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        public string MachineName { get; set; }

        /// <summary>
        /// A service key without a Status value has never been started, so it reads as Stopped.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                using (RegistryKey key = OpenService(false))
                    return (ServiceControllerStatus)Convert.ToInt32(key.GetValue("Status", (int)ServiceControllerStatus.Stopped));
            }
        }

        public void Start()
        {
            using (RegistryKey key = OpenService(true))
                key.SetValue("Status", (int)ServiceControllerStatus.Running, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Waits without a time limit, as the framework's overload without a timeout does.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(250);
        }

        /// <summary>
        /// A service that is not running cannot take a control request, and the manager refuses it.
        /// </summary>
        public void ExecuteCommand(int command)
        {
            using (RegistryKey key = OpenService(true))
            {
                if (Convert.ToInt32(key.GetValue("Status", 0)) != (int)ServiceControllerStatus.Running)
                    throw new InvalidOperationException("Cannot control " + ServiceName + " service, because it is not running.");
                List<string> sent = new List<string>((string[])key.GetValue("CustomCommands", new string[0]));
                sent.Add(command.ToString());
                key.SetValue("CustomCommands", sent.ToArray(), RegistryValueKind.MultiString);
            }
        }

        private RegistryKey OpenService(bool writable)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + ServiceName, writable);
            if (key == null)
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '" + MachineName + "'.");
            return key;
        }
    }
}
