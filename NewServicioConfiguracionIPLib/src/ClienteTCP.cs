/*
 * Wraps one outgoing TCP connection to the address and port held in its public fields. Conectar
 * opens the socket and hands it to a ConexionTCP, whose read notifications are re-raised through
 * this class's own InformacionLeida event. Enviar and Comprobar pass straight through to that
 * connection, so they must only be called after Conectar.
 */
using System.Net.Sockets;

namespace NewServicioConfiguracionIPLib
{
    class ClienteTCP
    {
        #region Variables

        private ConexionTCP _Conexion;

        /// <summary>
        /// Returns 0 until Conectar has created a connection.
        /// </summary>
        public int Identificador
        {
            get
            {
                if (_Conexion == null)
                    return 0;

                return _Conexion.Identificador;
            }
        }

        /// <summary>
        /// Read only when Conectar runs, so changing these affects the next connection and not one
        /// already open.
        /// </summary>
        public string DireccionIP = "10.70.11.30";
        public int PuertoTCP = 2051;
        #endregion

        #region Funciones publicas

        public void Conectar(int identificador)
        {
            TcpClient cliente = new TcpClient(DireccionIP, PuertoTCP);

            _Conexion = new ConexionTCP(identificador, cliente);
            _Conexion.InformacionLeida += new ConexionTCP.OnInformacionLeida(OnInformacionLeidaConexion);
        }
        public void Enviar(byte[] informacion, int tamInformacion)
        {
            _Conexion.Enviar(informacion, tamInformacion);
        }
        public void Comprobar()
        {
            _Conexion.Comprobar();
        }

        #endregion

        #region Gestion de eventos

        public delegate void OnInformacionLeida(int idConexion, byte[] informacion, int tamInformacion);
       
        public event OnInformacionLeida InformacionLeida;

        /// <summary>
        /// Relays each chunk from the connection unchanged; if nothing is subscribed, the chunk is
        /// dropped.
        /// </summary>
        private void OnInformacionLeidaConexion(int identificador, byte[] informacion, int tamInformacion)
        {
            if (InformacionLeida == null)
                return;

            InformacionLeida(identificador, informacion, tamInformacion);
        }

        #endregion
    }
}
