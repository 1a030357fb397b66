/*
 * Owns the network stream of an already connected TcpClient under a numeric identifier. Enviar
 * writes bytes straight to the stream, while Comprobar is polled by its caller, drains whatever
 * has already arrived and raises InformacionLeida with chunks of at most 1024 bytes.
 */
using System.Net.Sockets;

namespace NewServicioConfiguracionIPLib
{
    class ConexionTCP
    {
        #region Variables

        private int _Identificador;

        public int Identificador
        {
            get { return _Identificador; }
        }

        private NetworkStream _Stream;

        #endregion

        public delegate void OnInformacionLeida(int idConexion, byte[] informacion, int tamInformacion);
       
        public event OnInformacionLeida InformacionLeida;

        #region Constructores

        public ConexionTCP(int identificador, TcpClient conexion)
        {
            _Identificador = identificador;
            _Stream = conexion.GetStream();
        }
        #endregion

        public void Enviar(byte[] informacion, int tamInformacion)
        {
            _Stream.Write(informacion, 0, tamInformacion);
        }
        /// <summary>
        /// Reads one byte at a time only while data is available, so it never waits for more. With
        /// 2500 bytes waiting it raises three events of 1024, 1024 and 452 bytes. Every chunk uses
        /// the same buffer, which is overwritten afterwards, so a handler must copy any bytes it
        /// keeps.
        /// </summary>
        public void Comprobar()
        {
            int indice = 0;
            const int TAM_BUFF_LECT = 1024;
            byte[] bufferLect = new byte[TAM_BUFF_LECT];

            while (_Stream.DataAvailable)
            {
                _Stream.Read(bufferLect, indice, 1);
                indice++;

                if(indice == TAM_BUFF_LECT)
                {
                    if(InformacionLeida != null)
                        InformacionLeida(Identificador, bufferLect, indice);

                    indice = 0;
                }
            }

            if(indice != 0)
            {
                if (InformacionLeida != null)
                    InformacionLeida(Identificador, bufferLect, indice);
            }
        }
    }
}
