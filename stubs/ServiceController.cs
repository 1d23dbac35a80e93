// Stand-in for the Windows service manager's System.ServiceProcess.ServiceController, compiled
// into the program only off Windows. A service is the folder $SCM_DIR/NAME that stubs/nssm.exe
// writes (SCM_DIR defaults to the folder scm in the temp folder); its Status file holds the state.
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped,
        Running
    }

    public class ServiceController
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                var scm = Environment.GetEnvironmentVariable("SCM_DIR");
                if (string.IsNullOrEmpty(scm))
                    scm = Path.Combine(Path.GetTempPath(), "scm");
                var statusFile = Path.Combine(scm, serviceName, "Status");
                if (!File.Exists(statusFile))
                    throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(statusFile).Trim());
            }
        }
    }
}
