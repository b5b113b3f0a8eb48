// Stand-in for the Windows service control manager, used off Windows only: a service is a file in
// the folder that SCM_DIR names (else scm under the current folder) with four lines: display name,
// program path, dependencies joined by commas, status. stubs/advapi32.c creates and deletes them.
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : Component
    {
        private readonly string file;

        public ServiceController(string name, string machineName)
        {
            this.file = Path.Combine(Environment.GetEnvironmentVariable("SCM_DIR") ?? "scm", name);
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(this.file))
                    throw new InvalidOperationException("Service " + Path.GetFileName(this.file) + " was not found.");
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllLines(this.file)[3]);
            }
        }

        public void Start()
        {
            // A program that does not exist never reports that it is running.
            this.SetStatus(File.Exists(File.ReadAllLines(this.file)[1]) ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending);
        }

        public void Stop()
        {
            this.SetStatus(ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (this.Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("The service did not reach " + desiredStatus + " in time.");
                Thread.Sleep(250);
            }
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            var lines = File.ReadAllLines(this.file);
            lines[3] = status.ToString();
            File.WriteAllLines(this.file, lines);
        }
    }
}
