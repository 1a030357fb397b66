using System;
using System.Collections.Generic;

namespace Protocolo
{
    /// <summary>
    /// The terminal protocol over one line: codes requests to frames that the line transmits (IFSK) and
    /// decodes what the line receives (FSK bytes, DTMF tones, bytes of a COMANDO_FSK frame over IP) into
    /// requests and replies.
    /// </summary>
    public partial class ProtocoloTerminal
    {
        private IFSK _Linea;
        private readonly Queue<Peticion> _Pendientes = new Queue<Peticion>();
        private bool _Transmitiendo;
        private bool _EsperandoRespuesta;

        /// <summary>Names of the terminal parameters, for display (properties named after the configuration's).</summary>
        public class RecursosGestorClase
        {
        }

        /// <summary>Whether bytes that look like frame marks are escaped (FSK); IP lines carry raw bytes.</summary>
        public bool EscaparMensaje { get; set; } = true;

        public void Iniciar(IFSK linea)
        {
            _Linea = linea;
            Reset();
        }

        /// <summary>Drops what is queued or half received; the line is idle again.</summary>
        public void Reset()
        {
            lock (_Pendientes)
            {
                _Pendientes.Clear();
                _Transmitiendo = false;
                _EsperandoRespuesta = false;
            }
        }

        /// <summary>The line may transmit: requests queued from now on go out.</summary>
        public void IniciarTransmision()
        {
            _Transmitiendo = true;
        }

        public void FinalizarTransmision()
        {
            _Transmitiendo = false;
        }

        public void SalirEsperandoRespuesta()
        {
            _EsperandoRespuesta = false;
        }

        /// <summary>Queues a request for the terminal.</summary>
        public void EnviarPeticion(Peticion peticion)
        {
            lock (_Pendientes)
                _Pendientes.Enqueue(peticion);
        }
    }
}
