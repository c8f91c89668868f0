// Stand-in for System.ServiceProcess.ServiceController, which Mono leaves unimplemented. A service named X exists when
// X.exe is in the program folder; it runs under mono-service with the lock file X.lock there, and it is Running while
// the process whose id that file holds is alive, after a first second that stands for its OnStart (StartPending: a
// service that fails there is never Running). Stop sends it SIGTERM, so that its OnStop runs.
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, StartPending = 2, StopPending = 3, Running = 4, ContinuePending = 5, PausePending = 6, Paused = 7 }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : IDisposable
    {
        static readonly string folder = AppDomain.CurrentDomain.BaseDirectory;
        ServiceControllerStatus? pending;

        public ServiceController() { }

        /// <summary>
        /// Unlike the library, which accepts any well-formed name here and throws
        /// InvalidOperationException only when a missing service is first queried, this stub throws
        /// at construction when no matching .exe is in the program folder.
        /// </summary>
        public ServiceController(string name)
        {
            if (!File.Exists(Path.Combine(folder, name + ".exe")))
                throw new InvalidOperationException("Service " + name + " was not found");
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        public static ServiceController[] GetServices() =>
            Directory.GetFiles(folder, "*.exe").Select(f => new ServiceController(Path.GetFileNameWithoutExtension(f))).ToArray();

        string LockFile => Path.Combine(folder, ServiceName + ".lock");

        int Pid
        {
            get
            {
                int pid;
                return File.Exists(LockFile) && int.TryParse(File.ReadAllText(LockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid) ? pid : 0;
            }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                int pid = Pid;
                try
                {
                    if (pid != 0 && DateTime.Now - Process.GetProcessById(pid).StartTime < TimeSpan.FromSeconds(1))
                        return ServiceControllerStatus.StartPending;
                }
                catch (ArgumentException) { pid = 0; }
                var running = pid != 0;
                if (pending == ServiceControllerStatus.StartPending && !running || pending == ServiceControllerStatus.StopPending && running)
                    return pending.Value;
                pending = null;
                return running ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Start() => Start(new string[0]);

        public void Start(string[] args)
        {
            var info = new ProcessStartInfo("mono-service", "-l:" + LockFile + " " + ServiceName + ".exe " + string.Join(" ", args))
            { WorkingDirectory = folder, UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            try { Process.Start(info).WaitForExit(); }
            catch (Exception e) { throw new InvalidOperationException("Cannot start service " + ServiceName, e); }
            pending = ServiceControllerStatus.StartPending;
        }

        public void Stop()
        {
            int pid = Pid;
            if (pid == 0)
                throw new InvalidOperationException("Service " + ServiceName + " is not running");
            Process.Start("kill", "-TERM " + pid).WaitForExit();
            pending = ServiceControllerStatus.StopPending;
        }

        public void WaitForStatus(ServiceControllerStatus desired)
        {
            while (Status != desired)
                Thread.Sleep(250);
        }

        public void WaitForStatus(ServiceControllerStatus desired, TimeSpan timeout)
        {
            for (var until = DateTime.Now + timeout; Status != desired; Thread.Sleep(250))
                if (DateTime.Now > until)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
        }

        /// <summary>
        /// Refresh does nothing in this stub because Status is read afresh on every get, whereas
        /// the library caches Status after its first read and reads it again only after Refresh.
        /// </summary>
        public void Refresh() { }

        public void Dispose() { }
    }
}
