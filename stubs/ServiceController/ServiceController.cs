// Stand-in for System.ServiceProcess.ServiceController, whose Status, Start, Stop and Refresh throw
// NotImplementedException under Mono on Linux. It asks the sc stand-in (stubs/Sc, "sc" on PATH) as the real class
// asks the service control manager: "sc query" for the state (a service that sc does not know throws
// InvalidOperationException, as on Windows), "sc start"/"sc stop" to start and stop it. It is compiled into the
// parts that use the class (Compile Include in their csproj), where it takes the framework's class's place.
using System.Diagnostics;
using System.Threading;

namespace System.ServiceProcess
{
    internal class ServiceController : IDisposable
    {
        private ServiceControllerStatus? _Estado;

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        /// <summary>The state read at the first use or the last Refresh.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (!_Estado.HasValue)
                {
                    string salida;
                    if (Sc("query", out salida) != 0)
                        throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                    _Estado = salida.Contains("RUNNING") ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                }
                return _Estado.Value;
            }
        }

        public void Refresh()
        {
            _Estado = null;
        }

        public void Start()
        {
            Ordenar("start");
        }

        public void Stop()
        {
            Ordenar("stop");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime limite = DateTime.UtcNow + timeout;
            for (Refresh(); Status != desiredStatus; Refresh())
            {
                if (DateTime.UtcNow >= limite)
                    throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
        }

        private void Ordenar(string orden)
        {
            string salida;
            Refresh();
            if (Sc(orden, out salida) != 0)
                throw new InvalidOperationException("Cannot " + orden + " service " + ServiceName + " on computer '.'. " + salida.Trim());
        }

        private int Sc(string orden, out string salida)
        {
            ProcessStartInfo inicio = new ProcessStartInfo("sc", orden + " \"" + ServiceName + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process sc = Process.Start(inicio))
            {
                salida = sc.StandardOutput.ReadToEnd();
                sc.WaitForExit();
                return sc.ExitCode;
            }
        }
    }
}
