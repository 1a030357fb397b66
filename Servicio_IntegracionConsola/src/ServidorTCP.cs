using Servicio_IntegracionConsola.ComunicacionTCP;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace Servicio_IntegracionConsola
{
    /// <summary>
    /// Módulo que gestiona un servidor TCP básico
    /// Para cada conexión (cliente) nueva recibida se genera una nueva conexión que se almacena como campo de este servidor.
    /// Cada conexión estándar se comporta según el protocolo marcado
    /// este servidor implementa NotifConexionBasicaTCP para recibir los eventos de cada conexión.
    /// </summary>
    class ServidorTCP : NotifConexionBasicaTCP
    {
        /// <summary>
        /// This port is fixed, and a listener is bound to it on the first call to MetodoPeriodico.
        /// </summary>
        private int _PuertoTCP = 54321;
        private TcpListener _Listener;
        private List<ConexionBasicaTCP> _Conexiones;
        private NotifServidorTCP _Notificador;

        /// <summary>
        /// Constructor del servidor
        /// </summary>
        /// <param name="notificador">Notificador que recibe cambios en la conexión (nuevas conexiones nuevas emisiones de mensajes y recepciones de mensajes)</param>
        public ServidorTCP(NotifServidorTCP notificador)
        {
            _Notificador = notificador;
        }
        /// <summary>
        /// Método que detiene la escucha del servidor.
        /// </summary>
        public void CerrarServidor()
        {
            _Listener?.Stop();
            _Listener = null;
        }
        /// <summary>
        /// Desconecta la conexión que tenga como dirección la dirección IP indicada.
        /// </summary>
        /// <param name="direccionIP">La dirección puede ser ruta o ip+puerto.</param>
        public void CerrarConexion(string direccionIP)
        {
            if (_Conexiones == null)
                return;

            // Matching is an exact, case-sensitive string comparison, and only the first match is
            // closed.
            var encontrada = _Conexiones.FirstOrDefault(x => x.DireccionIP == direccionIP);
            if (encontrada == null)
                return;

            encontrada.Desconectar();

            // List.Remove returns false without error if the connection has already been removed,
            // for example by Desconexion during Desconectar.
            _Conexiones.Remove(encontrada);
        }
        /// <summary>
        /// Método que envía el mensaje indicado a la conexión indicada
        /// </summary>
        /// <param name="direccionIP">La dirección puede ser ruta o ip+puerto.</param>
        /// <param name="mensaje">El mensaje que se envía.</param>
        public bool EnviarMensaje(string direccionIP, string mensaje)
        {
            if (_Conexiones == null)
                return false;

            // Returns false when no connection has this exact address; otherwise the result is
            // whatever Emitir reports.
            var enviadora = _Conexiones.FirstOrDefault(x => x.DireccionIP == direccionIP);
            if (enviadora == null)
                return false;

            return enviadora.Emitir(mensaje);
        }
        /// <summary>
        /// Método periódico que gestiona:
        /// 1- Escuchar los clientes (nuevas conexiones derivadas).
        /// 2- Métodos periódicos de cada conexión.
        /// </summary>
        public bool MetodoPeriodico()
        {
            // Both steps always run. The result is the AND of all of them, so it is false on every
            // poll where no new client was waiting, even when nothing failed. Connections are
            // polled over a copy of the list because a connection's own MetodoPeriodico can call
            // Desconexion, which removes it from _Conexiones during the loop.
            bool todoOk = true;

            //1
            todoOk &= ComprobarNuevaConexion();

            //2
            if (_Conexiones != null)
                foreach (ConexionBasicaTCP connection in _Conexiones.ToList())
                    todoOk &= connection.MetodoPeriodico();

            return todoOk;
        }
        /// <summary>
        /// Método que gestiona si se ha recibido una nueva conexión y establece como conexiones las nuevas y manteniendo las anteriores.
        /// </summary>
        private bool ComprobarNuevaConexion()
        {
            if (_Listener == null)
            {
                // The listener is created and started on the first poll, not in the constructor.
                // Until then nothing listens on the port.
                _Listener = new TcpListener(_PuertoTCP);
                _Listener.Start();
            }

            // Pending does not block, so AcceptTcpClient below returns at once. At most one client
            // is accepted per call, so three queued clients need three polls.
            if (!_Listener.Pending())
                return false;

            // The list stays null until the first client is accepted. The public methods treat
            // null as "no connections".
            if (_Conexiones == null)
                _Conexiones = new List<ConexionBasicaTCP>();

            ConexionBasicaTCP nuevaConexion = new ConexionBasicaTCP(this, _Listener.AcceptTcpClient());
            _Conexiones.Add(nuevaConexion);

            var direccionIP = nuevaConexion.DireccionIP;

            return true;
        }

        #region NotifConexionBasicaTCP
        /// <summary>
        /// Función llamada al reconocerse una conexión por parte de un cliente tCP.
        /// </summary>
        /// <param name="conexion">Conexión que se ha generado.</param>
        public void Conexion(ConexionBasicaTCP conexion)
        {
            // With no observer, connection events are dropped silently; the server keeps running.
            if (_Notificador == null)
                return;
            _Notificador.Conexion(conexion.DireccionIP);
        }
        /// <summary>
        /// Función que recibe todo mensaje recibido por cada conexión.
        /// </summary>
        /// <param name="conexion">Conexión por la que se ha recibido el mensaje.</param>
        /// <param name="mensaje">Mensaje que se ha recibido.</param>
        public void RecepcionMensaje(ConexionBasicaTCP conexion, string mensaje)
        {
            if (_Notificador == null)
                return;
            _Notificador.RecepcionMensaje(conexion.DireccionIP, mensaje);
        }
        /// <summary>
        /// Función que recibe todo mensaje mandado por cada conexión.
        /// </summary>
        /// <param name="conexion">Conexión por la que se ha emitido el mensaje.</param>
        /// <param name="mensaje">Mensaje que se ha mandado.</param>
        public void EmisionMensaje(ConexionBasicaTCP conexion, string mensaje)
        {
            if (_Notificador == null)
                return;
            _Notificador.EmisionMensaje(conexion.DireccionIP, mensaje);
        }
        /// <summary>
        /// Función que recibe la desconexión de cada conexión.
        /// </summary>
        /// <param name="conexion">Conexión por la que se ha desconectado.</param>
        public void Desconexion(ConexionBasicaTCP conexion)
        {
            // The connection is removed before the observer is told, so the observer never sees it
            // among the live connections. The list is non-null here because it is created before
            // any connection exists.
            _Conexiones.Remove(conexion);

            // Exceptions thrown by the observer are swallowed, so a failing observer cannot
            // interrupt the poll that reported the disconnection.
            try
            {
                if (_Notificador == null)
                    return;
                _Notificador.Desconexion(conexion.DireccionIP);
            }
            catch { }
        }
        #endregion
    }
    /// <summary>
    /// Interfaz para emitir eventos de conexiones TCP
    /// </summary>
    interface NotifServidorTCP
    {
        /// <summary>
        /// Función que indica que se ha recibido una nueva conexión con la dirección indica (ruta/ip+puerto)
        /// </summary>
        /// <param name="direccion">La dirección puede ser ruta o ip+puerto.</param>
        void Conexion(string direccion);
        /// <summary>
        /// Función que indica la desconexión de la conexión de ip+puerto indicados.
        /// </summary>
        /// <param name="direccion">La dirección puede ser ruta o ip+puerto.</param>
        void Desconexion(string direccion);
        /// <summary>
        /// Función que indica que se ha recibido un mensaje proveniente de la conexión de ip+puerto indicados.
        /// </summary>
        /// <param name="direccionIP">La dirección puede ser ruta o ip+puerto.</param>
        /// <param name="mensaje">Mensaje recibido.</param>
        void RecepcionMensaje(string direccionIP, string mensaje);
        /// <summary>
        /// Función que indica que se ha emitido un mensaje por la conexión de ip+puerto indicados.
        /// </summary>
        /// <param name="direccionIP">La dirección puede ser ruta o ip+puerto.</param>
        /// <param name="mensaje">Mensaje emitido.</param>
        void EmisionMensaje(string direccionIP, string mensaje);
    }
}
