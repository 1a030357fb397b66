/*
 * Installs, uninstalls, starts, stops and restarts a Windows service, and logs start attempts to
 * the console and a file. The public Install, Uninstall and RestartService methods relaunch the
 * current assembly with a verb argument, asking for elevation on Windows 6 and later. That child
 * process reaches the static Internal_ methods, which call sc and edit the service's registry key.
 * Start and Stop first try sc and then fall back to ServiceController. Both confirm the result
 * through WaitForStatusChange, which throws after about 30 seconds without the target status.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Threading;

public class NXServiceInstaller
{
    public string ServiceName { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string ExecutableCommand { get; set; }

    /// <summary>
    /// Writes a timestamped line to the console and appends it to Log/NXService.log under the
    /// current directory; if the file write fails, for example because the folder is absent, only
    /// the exception message reaches the console.
    /// </summary>
    private void IncluirLog(string informacion)
    {
        String registro = String.Format("{0} {1}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), informacion);
        Console.WriteLine(registro);

        try
        {
            StreamWriter outputFile = new StreamWriter(Path.Combine(".", "Log", "NXService.log"), true);
            outputFile.WriteLine(registro);
            outputFile.Flush();
            outputFile.Close();
            outputFile.Dispose();
        }
        catch (Exception e)
        {
            registro = String.Format("{0} {1}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), e.Message);
            Console.WriteLine(registro);
        }
    }

    public NXServiceInstaller() 
    {
        this.ServiceName = "PAServidor";
        // Defaults to the full path of the running process's main module, with any ".vshost" text
        // removed.
        this.ExecutableCommand = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName.Replace(".vshost", "");

    }
    /// <summary>
    /// Builds an sc argument fragment such as " obj= X password= Y"; it is empty when UserName is
    /// null.
    /// </summary>
    public string UserAccountParams
    {
        get 
        { 
            if (UserName == null) 
                return "";
            return String.Format(" obj= {0} password= {1}", this.UserName, this.Password); 
        }

    }

    /// <summary>
    /// Removes embedded double quotes before wrapping, so ab"c becomes "abc" and null becomes "".
    /// </summary>
    private static string Entrecomillar(string valor)
    {
        return "\"" + (valor ?? "").Replace("\"", "") + "\"";
    }

    /// <summary>
    /// UseShellExecute must be true for the runas verb to take effect; the call blocks until the
    /// child process exits.
    /// </summary>
    private static void EjecutarProceso(string command, string arguments)
    {
        using (Process p = new Process())
        {
            p.StartInfo = new ProcessStartInfo(command, arguments);
            if (Environment.OSVersion.Version.Major >= 6)
            {
                p.StartInfo.Verb = "runas";
            }
            p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            p.StartInfo.UseShellExecute = true;
            p.Start();
            p.WaitForExit();
        }
    }

    internal static void Internal_Install(string serviceName, string executablePath)
    {
        String command;
        String parametros;

        string currentPath = Assembly.GetExecutingAssembly().Location;

        command = "sc";
		// binPath points at this manager assembly, not at the managed executable.
		parametros = "create " + Entrecomillar(serviceName) + " start= auto  binPath= \"" + currentPath + "\"";
        EjecutarProceso(command, parametros);

        command = "sc";
        // Tells the service control manager to restart the service 10 seconds after a failure and
        // to reset the failure count after 60 seconds.
        parametros = "failure " + Entrecomillar(serviceName) + "  reset= 60 actions= restart/10000";
        EjecutarProceso(command, parametros);


        RegistryKey system = Registry.LocalMachine.OpenSubKey("System");
        RegistryKey currentControlSet = system.OpenSubKey("CurrentControlSet");
        RegistryKey services = currentControlSet.OpenSubKey("Services");
        RegistryKey service = services.OpenSubKey(serviceName, true);
        service.SetValue("Description", "Servicio de Qualeto: " + serviceName + ".");
 
        // The executable path is kept under Parameters\Arguments rather than on the command line.
        RegistryKey parameters = service.CreateSubKey("Parameters");
        parameters.SetValue("Arguments", executablePath);
        // sc stores the quoted binPath, so "C:\x\m.exe" becomes "C:\x\m.exe" Name, and the service
        // process is launched with its own name as its argument.
        string sImagePath = Convert.ToString(service.GetValue("ImagePath")) + " " + serviceName;
        service.SetValue("ImagePath", sImagePath);

    }

    /// <summary>
    /// Because EjecutarProceso waits for exit, any earlier installation is fully removed before the
    /// elevated install starts.
    /// </summary>
    public void Install()
    {
        if (IsServiceInstalled())
        {
            Uninstall();
        }
        string currentPath = Assembly.GetExecutingAssembly().Location;
        // The child receives the quoted service name, then the quoted executable command, as
        // args[1] and args[2].
        EjecutarProceso(currentPath, String.Format("install {0} \"{1}\"", Entrecomillar(this.ServiceName), this.ExecutableCommand));
    }

    internal static void Internal_Uninstall(string serviceName)
    {
        // Uses a fresh instance so that Stop checks the named service rather than the default
        // name.
        NXServiceInstaller instalador = new NXServiceInstaller();
        instalador.ServiceName = serviceName;
        instalador.Stop();

        string command;
        String parametros;

        command = "sc";
        parametros = "delete " + Entrecomillar(serviceName);
        EjecutarProceso(command, parametros);

        // Registry errors are ignored, since the key may already be gone once sc delete has run.
        try
        {
            RegistryKey system = Registry.LocalMachine.OpenSubKey("System");
            RegistryKey currentControlSet = system.OpenSubKey("CurrentControlSet");
            RegistryKey services = currentControlSet.OpenSubKey("Services");
            RegistryKey service = services.OpenSubKey(serviceName, true);
            if (service != null)
            {
                service.DeleteSubKeyTree("Parameters");
            }
        }
        catch
        {
        }

    }

    public void Uninstall()
    {
        if (!IsServiceInstalled())
        {
            return;
        }
        // Stops the service in this process first; the elevated child stops it again through
        // Internal_Uninstall.
        Stop();
        string currentPath = Assembly.GetExecutingAssembly().Location;
        EjecutarProceso(currentPath, String.Format("uninstall {0}", Entrecomillar(this.ServiceName)));
    }

    public void Start()
    {
        if (IsServiceRunning())
        {
            return;
        }

        // The first attempt uses sc and the second uses ServiceController. A timeout in
        // WaitForStatusChange throws, and the catch blocks turn it into the next attempt or a log
        // line.
        using (var serviceController = new ServiceController(ServiceName))
        {
            try
            {
                IncluirLog("Start: iniciando sc start " + ServiceName);
                EjecutarProceso("sc", "start " + Entrecomillar(ServiceName));
                IncluirLog("Start: fin de la llamada a sc start " + ServiceName);

                WaitForStatusChange(serviceController, ServiceControllerStatus.Running);
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    IncluirLog("Start: PAServidor se ha iniciado correctamente con 'sc start'");
                    return;
                }
            }
            catch (Exception ex)
            {
                IncluirLog("Start: 'sc start' ha generado excepción: " + ex.Message);
            }

            try
            {
                IncluirLog("Start: serviceController.Start()");
                serviceController.Start();
                IncluirLog("Start: fin de la llamada a serviceController.Start()");

                WaitForStatusChange(serviceController, ServiceControllerStatus.Running);
                if (serviceController.Status == ServiceControllerStatus.Running)
                {
                    IncluirLog("Start: PAServidor se ha iniciado correctamente con serviceController.start()");
                    return;
                }
            }
            catch (Exception ex)
            {
                IncluirLog("Start: serviceController.Start() ha generado excepción: " + ex.Message);
            }
            IncluirLog("Start: El servidor no se ha iniciado correctamente");
        }
    }

    /// <summary>
    /// Follows the same two-step pattern as Start but writes no log. An exception on the second
    /// attempt ends the method silently.
    /// </summary>
    public void Stop()
    {
        if (!IsServiceRunning())
        {
            return;
        }

        using (var serviceController = new ServiceController(ServiceName))
        {

            try
            {
                EjecutarProceso("sc", "stop " + Entrecomillar(ServiceName));
                WaitForStatusChange(serviceController, ServiceControllerStatus.Stopped);
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                serviceController.Stop();
                WaitForStatusChange(serviceController, ServiceControllerStatus.Stopped);
                if (serviceController.Status == ServiceControllerStatus.Stopped)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }
        }
    }

    internal static void Internal_Restart(string serviceName)
    {
        using (ServiceController service = new ServiceController(serviceName))
        {
            // Each wait polls for about 30 seconds and throws if the status is not
            // reached.
            if (service.Status != ServiceControllerStatus.Stopped)
            {
                service.Stop();
                WaitForStatusChange(service, ServiceControllerStatus.Stopped);
            }

            // This runs whether or not a stop was needed, so an already stopped service is simply
            // started.
            service.Start();
            WaitForStatusChange(service, ServiceControllerStatus.Running);
        }
    }

    public void RestartService()
    {
        if (!IsServiceInstalled())
        {
            return;
        }

        // Restarting runs in an elevated child through the "restart" verb.
        string currentPath = Assembly.GetExecutingAssembly().Location;

        EjecutarProceso(currentPath, String.Format("restart {0}", Entrecomillar(this.ServiceName)));
    }

    public virtual Boolean IsServiceInstalled()
    {
        using (var serviceController = new ServiceController(ServiceName))
        {
            try
            {
                // Reading Status throws InvalidOperationException when no service has this name,
                // which is how absence is detected.
                var status = serviceController.Status;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Exception e)
            {
                // Other exceptions are reported to the Application event log under the source
                // "ServiceManager" and counted as not installed.
                EventLog.WriteEntry("ServiceManager",e.ToString(), EventLogEntryType.Error);
                return false;
            }
            return true;
        }
    }

    public Boolean IsServiceRunning()
    {
        // Checking installation first keeps the Status read below from throwing for a missing
        // service.
        if (!IsServiceInstalled())
        {
            return false;
        }

        using (var serviceController = new ServiceController(ServiceName))
        {
            return serviceController.Status == ServiceControllerStatus.Running;
        }
    }

    private static void WaitForStatusChange(ServiceController serviceController, ServiceControllerStatus newStatus)
    {
        var count = 0;
        // This allows up to 30 one-second polls. Refresh is needed because Status is cached; if
        // the target is reached after 3 polls, the method returns after about 3 seconds.
        while (serviceController.Status != newStatus && count < 30)
        {
            Thread.Sleep(1000);
            serviceController.Refresh();
            count++;
        }
        if (serviceController.Status != newStatus)
        {
            throw new Exception("Failed to change status of service. New status: " + newStatus);
        }
    }
}
