// Stand-in for the Windows service manager's System.ServiceProcess.ServiceController, which Mono
// does not implement: the services are the subkeys of HKLM\SYSTEM\CurrentControlSet\Services, as
// Windows keeps them. Only the members the uninstaller calls are here.
using System;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
    }

    public class ServiceController
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        private ServiceControllerStatus status = ServiceControllerStatus.Stopped;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public static ServiceController[] GetServices()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey);
            string[] names = key == null ? new string[0] : key.GetSubKeyNames();
            return Array.ConvertAll(names, name => new ServiceController(name));
        }

        public void Start()
        {
            CheckRegistered("start");
            status = ServiceControllerStatus.Running;
        }

        public void Stop()
        {
            CheckRegistered("stop");
            status = ServiceControllerStatus.Stopped;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            if (status != desiredStatus)
            {
                throw new InvalidOperationException("Service " + ServiceName + " is " + status + ".");
            }
        }

        private void CheckRegistered(string action)
        {
            if (Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + ServiceName) == null)
            {
                throw new InvalidOperationException("Cannot " + action + " service " + ServiceName + ": it is not installed.");
            }
        }
    }
}
