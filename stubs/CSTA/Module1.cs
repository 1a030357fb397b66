// Stand-in for the native entry points of the CSTA client library (its Module1). A link is
// opened, without network, to the CentralitaCSTA that a test registers at the address; invoke ids
// are numbered per link, monitor start and stop are answered, and messages are read with a timeout.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

public static unsafe class Module1
{
    private class Enlace
    {
        public CentralitaCSTA Centralita;
        public Queue<IntPtr> Mensajes = new Queue<IntPtr>();
        public int UltimoInvokeId;
        public HashSet<string> Monitorizadas = new HashSet<string>();
    }

    private static readonly Dictionary<int, Enlace> _Enlaces = new Dictionary<int, Enlace>();
    private static int _UltimoLink;

    // Link number, or -1 when no PBX answers at the address.
    public static int OpenLink(sbyte* address)
    {
        CentralitaCSTA centralita = address == null ? null : CentralitaCSTA.Buscar(new string(address));
        if (centralita == null) return -1;
        lock (_Enlaces)
        {
            _Enlaces.Add(++_UltimoLink, new Enlace { Centralita = centralita });
            return _UltimoLink;
        }
    }

    public static int SendMonitorStart(int link, sbyte* device, int a, int b, int c, int d)
    {
        return Enviar(link, device, true);
    }

    public static int SendMonitorStop(int link, sbyte* device, int a, int b, int c)
    {
        return Enviar(link, device, false);
    }

    public static void SendQuit(int link)
    {
        lock (_Enlaces)
        {
            Enlace enlace;
            if (!_Enlaces.TryGetValue(link, out enlace)) return;
            _Enlaces.Remove(link);
            while (enlace.Mensajes.Count > 0) ExtCstaMsg__Free((ExtCstaMsg*)enlace.Mensajes.Dequeue());
            Monitor.PulseAll(_Enlaces);
        }
    }

    // Next message of the link, or null when none comes within timeout ms or the link is closed.
    public static ExtCstaMsg* ReadMsg(int link, int timeout)
    {
        DateTime limite = DateTime.Now.AddMilliseconds(timeout);
        lock (_Enlaces)
        {
            while (true)
            {
                Enlace enlace;
                if (!_Enlaces.TryGetValue(link, out enlace)) return null;
                if (enlace.Mensajes.Count > 0) return (ExtCstaMsg*)enlace.Mensajes.Dequeue();
                int resta = (int)(limite - DateTime.Now).TotalMilliseconds;
                if (resta <= 0) return null;
                Monitor.Wait(_Enlaces, resta);
            }
        }
    }

    public static void ExtCstaMsg__Free(ExtCstaMsg* msg)
    {
        Marshal.FreeHGlobal((IntPtr)msg->Device);
        Marshal.FreeHGlobal((IntPtr)msg->Calling);
        Marshal.FreeHGlobal((IntPtr)msg->Called);
        Marshal.FreeHGlobal((IntPtr)msg);
    }

    // A monitor start lists the device on the link and a stop takes it off, whether or not the
    // reply is withheld.
    private static int Enviar(int link, sbyte* device, bool monitorizar)
    {
        lock (_Enlaces)
        {
            Enlace enlace;
            if (!_Enlaces.TryGetValue(link, out enlace)) return -1;
            string extension = device == null ? null : new string(device);
            if (monitorizar) enlace.Monitorizadas.Add(extension);
            else enlace.Monitorizadas.Remove(extension);
            int invokeId = ++enlace.UltimoInvokeId;
            if (!enlace.Centralita.RetenerRespuestas)
                Poner(enlace, ExtCstaMsg.Reply, invokeId, 0, null, null, null);
            return invokeId;
        }
    }

    internal static void Publicar(CentralitaCSTA centralita, int evento, string device, string calling, string called)
    {
        lock (_Enlaces)
        {
            foreach (Enlace enlace in _Enlaces.Values)
                if (enlace.Centralita == centralita) Poner(enlace, ExtCstaMsg.Event, 0, evento, device, calling, called);
        }
    }

    internal static bool Monitorizada(CentralitaCSTA centralita, string extension)
    {
        lock (_Enlaces)
        {
            foreach (Enlace enlace in _Enlaces.Values)
                if (enlace.Centralita == centralita && enlace.Monitorizadas.Contains(extension)) return true;
            return false;
        }
    }

    internal static int EnlacesAbiertos(CentralitaCSTA centralita)
    {
        lock (_Enlaces)
        {
            int n = 0;
            foreach (Enlace enlace in _Enlaces.Values) if (enlace.Centralita == centralita) n++;
            return n;
        }
    }

    private static void Poner(Enlace enlace, int type, int invokeId, int eventType, string device, string calling, string called)
    {
        ExtCstaMsg* msg = (ExtCstaMsg*)Marshal.AllocHGlobal(sizeof(ExtCstaMsg));
        msg->Type = type;
        msg->InvokeId = invokeId;
        msg->EventType = eventType;
        msg->Device = (sbyte*)Marshal.StringToHGlobalAnsi(device);
        msg->Calling = (sbyte*)Marshal.StringToHGlobalAnsi(calling);
        msg->Called = (sbyte*)Marshal.StringToHGlobalAnsi(called);
        enlace.Mensajes.Enqueue((IntPtr)msg);
        Monitor.PulseAll(_Enlaces);
    }
}
