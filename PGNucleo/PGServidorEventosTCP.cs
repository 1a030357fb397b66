/*
 * Pairs a listener with a PGGestorEventosTCP: a background thread accepts clients and hands each
 * socket to the manager, which reads it and later sends over it. The manager's events are relayed
 * one to one, EventoRecibido adding this server as sender; events raised by reading or probing
 * arrive on background threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PGNucleo
{
    /// <summary>
    /// Listens on a port for client PCs, and carries events to and from them over their connections (the
    /// PGGestorEventosTCP protocol).
    /// </summary>
    public class PGServidorEventosTCP
    {
        public delegate void Delegate_EventoRecibido(PGServidorEventosTCP servidor, PGDireccionTCP direccion, PGEvento evento);

        public event Delegate_EventoRecibido EventoRecibido;
        public event PGGestorEventosTCP.Delegate_EventoEnviadoFallido EventoEnviadoFallido;
        public event PGGestorEventosTCP.Delegate_EventoRecibidoFallido EventoRecibidoFallido;
        public event PGGestorEventosTCP.Delegate_ConexionProbada ConexionProbada;

        /// <summary>The connections of the clients.</summary>
        public PGGestorEventosTCP GestorEventosTCP { get; } = new PGGestorEventosTCP();

        private TcpListener _Escucha;

        public PGServidorEventosTCP()
        {
            // Wired once here, so handlers added to this class at any time receive the relayed
            // events.
            GestorEventosTCP.EventoRecibido += (d, e) => EventoRecibido?.Invoke(this, d, e);
            GestorEventosTCP.EventoEnviadoFallido += (d, e, ex) => EventoEnviadoFallido?.Invoke(d, e, ex);
            GestorEventosTCP.EventoRecibidoFallido += (d, ex) => EventoRecibidoFallido?.Invoke(d, ex);
            GestorEventosTCP.ConexionProbada += (d, c) => ConexionProbada?.Invoke(d, c);
        }

        public void IniciarServidor(int puerto)
        {
            TcpListener escucha = new TcpListener(IPAddress.Any, puerto);
            escucha.Start();
            _Escucha = escucha;
            // The thread gets the listener itself, not _Escucha, so clearing the field on stop
            // cannot leave it reading null.
            new Thread(() => Aceptar(escucha)) { IsBackground = true, Name = "Servidor eventos TCP " + puerto }.Start();
        }

        private void Aceptar(TcpListener escucha)
        {
            try
            {
                while (true)
                    GestorEventosTCP.AgregarConexion(escucha.AcceptTcpClient());
            }
            catch (Exception)
            {
                // stopped
            }
        }

        public void FinalizarServidor()
        {
            _Escucha?.Stop();
            _Escucha = null;
            // CerrarTodas removes each entry before closing it, so the readers end without raising
            // ConexionProbada.
            GestorEventosTCP.CerrarTodas();
        }

        /// <summary>Sends the event to the client at that address.</summary>
        public void EnviarEnvento(PGDireccionTCP direccion, PGEvento evento)
        {
            // Sending to an address with no accepted connection makes the manager dial it.
            GestorEventosTCP.EnviarEvento(direccion, evento);
        }
    }
}
