// Stand-in for the Windows service control manager (System.ServiceProcess), used when not on Windows.
// Service states live in the folder named by DSA_SERVICES_DIR: one file per service, the file name
// being the service name and its content the status name (e.g. "Stopped"). Start, Stop and Continue
// write the new state; WaitForStatus re-reads the file, so another process can move a pending state on.
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController : IDisposable
    {
        private const string EnvironmentVariable = "DSA_SERVICES_DIR";

        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(250);

        private readonly string _serviceName;

        public ServiceController(string name)
        {
            _serviceName = name;
        }

        /// <summary>
        /// The state read from the service's file now.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                string path = StateFile();
                string text = File.ReadAllText(path).Trim();
                if (!Enum.TryParse(text, true, out ServiceControllerStatus status) || !Enum.IsDefined(typeof(ServiceControllerStatus), status))
                {
                    throw new InvalidOperationException($"The state file {path} of service {_serviceName} holds no service status: '{text}'");
                }
                return status;
            }
        }

        /// <summary>
        /// Starts a stopped service.
        /// </summary>
        public void Start()
        {
            Move("start", ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);
        }

        /// <summary>
        /// Stops a running or paused service.
        /// </summary>
        public void Stop()
        {
            Move("stop", ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
        }

        /// <summary>
        /// Resumes a paused service.
        /// </summary>
        public void Continue()
        {
            Move("resume", ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
        }

        /// <summary>
        /// Waits until the service has the desired state; TimeoutException once the timeout has passed.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (!Enum.IsDefined(typeof(ServiceControllerStatus), desiredStatus))
            {
                throw new ArgumentException($"Invalid value {(int)desiredStatus} for argument {nameof(desiredStatus)}", nameof(desiredStatus));
            }

            DateTime deadline = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                TimeSpan left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(left < PollInterval ? left : PollInterval);
            }
        }

        public void Dispose()
        {
        }

        private void Move(string action, ServiceControllerStatus to, params ServiceControllerStatus[] from)
        {
            ServiceControllerStatus current = Status;
            if (!from.Contains(current))
            {
                throw new InvalidOperationException($"Cannot {action} service {_serviceName} on computer '.': it is {current}.");
            }
            File.WriteAllText(StateFile(), to.ToString());
        }

        /// <summary>
        /// The service's file in the services folder, its name compared without case as Windows does;
        /// InvalidOperationException when there is none.
        /// </summary>
        private string StateFile()
        {
            string folder = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrEmpty(folder))
            {
                throw new InvalidOperationException($"No service control manager: the environment variable {EnvironmentVariable} is not set");
            }

            string path = string.IsNullOrEmpty(_serviceName) || _serviceName.IndexOfAny(new[] { '/', '\\' }) >= 0 || !Directory.Exists(folder)
                ? null
                : Directory.EnumerateFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileName(f), _serviceName, StringComparison.OrdinalIgnoreCase));
            return path ?? throw new InvalidOperationException($"Service {_serviceName} was not found on computer '.'.");
        }
    }
}
