using System;
using System.Collections.Generic;
using System.IO;

namespace Protocolo
{
    /// <summary>
    /// The terminal protocol over one line: codes requests to frames that the line transmits (IFSK) and
    /// decodes what the line receives (FSK bytes, DTMF tones, bytes of a COMANDO_FSK frame over IP) into
    /// requests and replies (frame layout: <see cref="Trama"/>). One request is outstanding at a time; the
    /// others wait their turn. A request received is handed to the line and its reply goes straight back.
    /// </summary>
    public partial class ProtocoloTerminal
    {
        /// <summary>Seconds a request waits for its reply before the line hears of a failed send.</summary>
        public const int SegundosRespuesta = 10;

        /// <summary>Seconds a half-received frame is kept.</summary>
        public const int SegundosRecepcion = 2;

        private IFSK _Linea;
        private readonly Queue<Peticion> _Pendientes = new Queue<Peticion>();
        private bool _EsperandoRespuesta;
        private byte[] _UltimaTrama;
        private DateTime _InicioEspera;

        private readonly MemoryStream _Recibido = new MemoryStream();
        private bool _EnTrama;
        private bool _Escape;
        private DateTime _InicioRecepcion;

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
                _EsperandoRespuesta = false;
                _UltimaTrama = null;
                _Recibido.SetLength(0);
                _EnTrama = false;
                _Escape = false;
            }
        }

        /// <summary>The line goes into protocol mode (FSK on); a request sent now goes out even if the last one was
        /// never answered (a retry).</summary>
        public void IniciarTransmision()
        {
            lock (_Pendientes)
            {
                _EsperandoRespuesta = false;
            }
            _Linea?.ActivarFSK(true);
        }

        /// <summary>The conversation is over: nothing more is sent, FSK off.</summary>
        public void FinalizarTransmision()
        {
            lock (_Pendientes)
            {
                _Pendientes.Clear();
                _EsperandoRespuesta = false;
            }
            _Linea?.ActivarFSK(false);
        }

        /// <summary>Stops waiting for the outstanding reply; the next queued request goes out.</summary>
        public void SalirEsperandoRespuesta()
        {
            lock (_Pendientes)
                _EsperandoRespuesta = false;
            EnviarSiguiente();
        }

        /// <summary>Sends a request to the terminal, or queues it behind the one awaiting its reply.</summary>
        public void EnviarPeticion(Peticion peticion)
        {
            lock (_Pendientes)
                _Pendientes.Enqueue(peticion);
            EnviarSiguiente();
        }

        private void EnviarSiguiente()
        {
            byte[] trama;
            lock (_Pendientes)
            {
                if (_EsperandoRespuesta || _Pendientes.Count == 0 || _Linea == null)
                    return;
                trama = Trama.Codificar(_Pendientes.Dequeue(), EscaparMensaje);
                _UltimaTrama = trama;
                _EsperandoRespuesta = true;
                _InicioEspera = DateTime.Now;
            }
            _Linea.TransmitirFSK(trama);
        }

        /// <summary>A byte received by FSK: frames run from STX to ETX, DLE escapes the next byte.</summary>
        public void OnFSK(byte valor)
        {
            byte[] cuerpo = null;
            lock (_Pendientes)
            {
                if (valor == Trama.STX)
                {
                    _Recibido.SetLength(0);
                    _EnTrama = true;
                    _Escape = false;
                    _InicioRecepcion = DateTime.Now;
                }
                else if (!_EnTrama)
                    return;
                else if (valor == Trama.ETX)
                {
                    cuerpo = _Recibido.ToArray();
                    _Recibido.SetLength(0);
                    _EnTrama = false;
                }
                else if (valor == Trama.DLE)
                    _Escape = true;
                else
                {
                    _Recibido.WriteByte(_Escape ? (byte)(valor ^ 0x20) : valor);
                    _Escape = false;
                }
            }
            if (cuerpo != null)
                Procesar(cuerpo);
        }

        /// <summary>A byte of a frame received over IP, at its offset in the frame; the last byte closes it.</summary>
        public void OnEth(byte valor, int offset, bool ultimo)
        {
            byte[] trama = null;
            lock (_Pendientes)
            {
                // The offset is one byte on the wire: a frame over 255 bytes runs on from 0 again.
                if ((offset & 0xFF) == 0 && (_Recibido.Length & 0xFF) != 0)
                    _Recibido.SetLength(0);
                if (_Recibido.Length == 0)
                    _InicioRecepcion = DateTime.Now;
                if ((offset & 0xFF) != (_Recibido.Length & 0xFF))
                {
                    // A byte was lost: the frame is dropped.
                    _Recibido.SetLength(0);
                    return;
                }
                _Recibido.WriteByte(valor);
                if (ultimo)
                {
                    trama = _Recibido.ToArray();
                    _Recibido.SetLength(0);
                }
            }
            if (trama != null && trama.Length >= 2 && trama[0] == Trama.STX && trama[trama.Length - 1] == Trama.ETX)
            {
                byte[] cuerpo = new byte[trama.Length - 2];
                Array.Copy(trama, 1, cuerpo, 0, cuerpo.Length);
                Procesar(cuerpo);
            }
        }

        /// <summary>A DTMF tone from the terminal: '*' while a reply is awaited asks for the request again.</summary>
        public void OnDtmf(char tono, int duracion)
        {
            byte[] trama = null;
            lock (_Pendientes)
            {
                if (tono == '*' && _EsperandoRespuesta && _UltimaTrama != null)
                {
                    trama = _UltimaTrama;
                    _InicioEspera = DateTime.Now;
                }
            }
            if (trama != null)
                _Linea.TransmitirFSK(trama);
        }

        /// <summary>The line has sent all it was given.</summary>
        public void OnFinBuffer()
        {
            _Linea?.OnTxFinalizada();
        }

        /// <summary>Called every tick: a half frame too old is dropped; a reply awaited too long is a failed send.</summary>
        public void ActualizarPeriodico()
        {
            bool error = false;
            lock (_Pendientes)
            {
                if (_Recibido.Length > 0 && (DateTime.Now - _InicioRecepcion).TotalSeconds > SegundosRecepcion)
                {
                    _Recibido.SetLength(0);
                    _EnTrama = false;
                    _Escape = false;
                }
                if (_EsperandoRespuesta && (DateTime.Now - _InicioEspera).TotalSeconds > SegundosRespuesta)
                {
                    _EsperandoRespuesta = false;
                    error = true;
                }
            }
            if (error)
            {
                _Linea?.OnErrorEnvio();
                EnviarSiguiente();
            }
        }

        private void Procesar(byte[] cuerpo)
        {
            object mensaje = Trama.Decodificar(cuerpo);
            if (mensaje is Peticion peticion)
            {
                Respuesta respuesta = _Linea?.OnComandoRecibido(peticion);
                if (respuesta != null && _Linea != null)
                    _Linea.TransmitirFSK(Trama.Codificar(respuesta, EscaparMensaje));
            }
            else if (mensaje is Respuesta respuesta)
            {
                lock (_Pendientes)
                    _EsperandoRespuesta = false;
                _Linea?.OnRespuestaRecibida(respuesta);
                EnviarSiguiente();
            }
        }
    }
}
