/*
 * Runs as a Windows service that launches one external program, with its path read from the
 * registry, and stops the service when that program exits or its Process object is disposed.
 * InternalStart kills any previous child, starts a new one in that program's own folder and hooks
 * its Exited and Disposed events. OnStop and OnShutdown only kill the child. The current child is
 * held in _ProcApplication.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

namespace NXServiceManager;

public class NXService : ServiceBase
{
    private Process _ProcApplication;

    private IContainer components;

    public NXService()
    {
        InitializeComponent();
        // Set after InitializeComponent, so it replaces "Service1"; it also names the registry key
        // that ReadArguments opens.
        ServiceName = "PAServidor";
        CanPauseAndContinue = false;
        CanShutdown = true;
        CanStop = true;
    }

    /// <summary>
    /// Runs the child once outside the service host: it starts the child, waits until the child's
    /// input is idle, then kills it.
    /// </summary>
    internal void StartDebug(string[] args)
    {
        InternalStart(args);
        _ProcApplication.WaitForInputIdle();
        FinishApplication();
    }

    public void InternalStart(string[] args)
    {
        FinishApplication();
        var commandLine = ReadArguments(ServiceName);
        _ProcApplication = new Process();
        _ProcApplication.Disposed += _ProcApplication_Disposed;
        _ProcApplication.Exited += _ProcApplication_Exited;
        _ProcApplication.EnableRaisingEvents = true;
        // The whole Arguments value is used as the file name to start, and GetDirectoryName takes
        // the working folder from it.
        _ProcApplication.StartInfo = new ProcessStartInfo(commandLine);
        _ProcApplication.StartInfo.WorkingDirectory = Path.GetDirectoryName(commandLine);
        // If Start returns false, the service stops itself.
        if (!_ProcApplication.Start()) FinishService();
    }

    private void FinishService()
    {
        FinishApplication();
        Stop();
    }

    private void FinishApplication()
    {
        try
        {
            if (_ProcApplication != null)
            {
                var pApp = _ProcApplication;
                // The field is cleared before Kill, so a re-entrant call from an event handler
                // finds null and skips the kill. Any exception from these calls is swallowed.
                _ProcApplication = null;
                pApp.Kill();
                pApp.WaitForExit(3000);
                pApp.Close();
                pApp.Dispose();
            }
        }
        catch
        {
        }
    }

    protected override void OnStart(string[] args)
    {
        InternalStart(args);
    }

    private void _ProcApplication_Exited(object sender, EventArgs e)
    {
        FinishService();
    }

    private void _ProcApplication_Disposed(object sender, EventArgs e)
    {
        FinishService();
    }

    protected override void OnStop()
    {
        FinishApplication();
    }

    protected override void OnShutdown()
    {
        FinishApplication();
    }

    protected override void OnCustomCommand(int command)
    {
    }

    protected string ReadArguments(string serviceName)
    {
        // Reads HKLM\System\CurrentControlSet\Services\<serviceName>\Parameters\Arguments. If a
        // key is absent, OpenSubKey returns null and the next call throws.
        return (string)Registry.LocalMachine.OpenSubKey("System")
            .OpenSubKey("CurrentControlSet")
            .OpenSubKey("Services")
            .OpenSubKey(serviceName, false)
            .OpenSubKey("Parameters", false)
            .GetValue("Arguments");
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        ServiceName = "Service1";
    }
}
