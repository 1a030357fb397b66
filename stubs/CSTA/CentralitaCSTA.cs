// Stand-in for the PBX behind the native CSTA client library, played by a test or a try. It
// listens at an address (no network) for Module1.OpenLink, answers monitor start and stop on
// each link opened to it unless RetenerRespuestas is set, keeps the extensions each link monitors,
// and posts call events for an extension.

using System;
using System.Collections.Generic;

public class CentralitaCSTA : IDisposable
{
    private static readonly Dictionary<string, CentralitaCSTA> _Centralitas = new Dictionary<string, CentralitaCSTA>();

    public string Direccion { get; private set; }
    public volatile bool RetenerRespuestas;

    public CentralitaCSTA(string direccion)
    {
        Direccion = direccion;
        lock (_Centralitas) _Centralitas[direccion] = this;
    }

    internal static CentralitaCSTA Buscar(string direccion)
    {
        CentralitaCSTA centralita;
        lock (_Centralitas) _Centralitas.TryGetValue(direccion, out centralita);
        return centralita;
    }

    public int EnlacesAbiertos { get { return Module1.EnlacesAbiertos(this); } }

    // Whether a link to this PBX has a monitor started on the extension and not stopped.
    public bool Monitorizada(string extension)
    {
        return Module1.Monitorizada(this, extension);
    }

    public void Llamando(string extension, string llamante, string marcado)
    {
        Module1.Publicar(this, ExtCstaMsg.Delivered, extension, llamante, marcado);
    }

    public void Hablando(string extension, string llamante, string marcado)
    {
        Module1.Publicar(this, ExtCstaMsg.Established, extension, llamante, marcado);
    }

    public void Reposo(string extension)
    {
        Module1.Publicar(this, ExtCstaMsg.ConnectionCleared, extension, null, null);
    }

    public void Dispose()
    {
        lock (_Centralitas) if (Buscar(Direccion) == this) _Centralitas.Remove(Direccion);
    }
}
