/*
 * Talks to one touch screen over a TCP socket, one request and one framed reply at a time, and
 * drives it through a state machine. The current state does its step in MetodoPeriodico, and
 * PasarSiguienteEstado picks the next one. Bytes read but not yet framed wait in a buffer that
 * disconnecting clears. Incidence lists are kept in two copies, the database's and the screen's,
 * with a Procesado flag marking what each pass has handled. Punches are saved to the database and
 * optionally to a text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BD;
using Servicio_IntegracionBravero.EstadosPantallaTactil;

namespace Servicio_IntegracionBravero
{
    /// <summary>
    /// An NX0381 touch screen (resource type -67) on TCP 16666, framed as the Bravero terminals (STX ... ETX). Its
    /// states (EstadosPantallaTactil) set the clock, read and update its incidence list and download its punches; the
    /// periodic ones run again when their FechaNextActivacion comes.
    /// </summary>
    class PantallaTactil
    {
        /// <summary>
        /// Shared by every screen. GetMensaje reads the frame bytes from it, so it must be set
        /// before any request is sent.
        /// </summary>
        public static ConstructorMensajes ConstructorMensajes { get; set; }
        public static kNotificadorInterfaz NotificadorInterfaz { get; set; }

        private Socket _SocketTCP;
        /// <summary>
        /// Holds bytes received but not yet returned as part of a frame; emptied whenever the
        /// connection is dropped.
        /// </summary>
        private byte[] _BufferTCPPendiente = new byte[0];
        private EstadoPantallaTactil _Estado;
        /// <summary>
        /// Kept for the screen's lifetime so that their FechaNextActivacion survives between
        /// cycles; the other states are created anew each time.
        /// </summary>
        private readonly EstadoPantallaTactil _PoniendoHora, _ActualizandoIncidencias, _DescargandoMarcas;
        /// <summary>
        /// Holds the incidences the screen reports, keyed by identifier; a later one with the same
        /// identifier replaces the earlier one.
        /// </summary>
        private readonly Dictionary<int, kIncidencia> _IncidenciasHW = new Dictionary<int, kIncidencia>();
        private List<kIncidencia> _IncidenciasBD = new List<kIncidencia>();
        private int _NumMarcas;

        public int Identificador { get; set; }
        public int IdExterior { get; set; }
        public string DireccionIP { get; set; }
        public int PuertoTCP { get; set; }
        public bool ExportaFichero { get; set; }
        public string SufijoFicheroDescarga { get; set; }
        public bool Procesado { get; set; }

        public EstadoPantallaTactil Estado
        {
            get { return _Estado; }
            set
            {
                // The old state is deactivated before the new one is stored, notified and
                // activated.
                _Estado?.Desactivar();
                _Estado = value;
                NotificadorInterfaz?.NuevosEstadoDispositivo(Identificador, "", DireccionIP, value.ToString());
                value.Activar();
            }
        }

        public PantallaTactil()
        {
            _PoniendoHora = new PantallaTactilPoniendoHora(this);
            _ActualizandoIncidencias = new PantallaTactilActualizandoIncidencias(this);
            _DescargandoMarcas = new PantallaTactilDescagandoMarcas(this);
            // Sets the field directly, so no state is activated and nothing is notified until
            // Iniciar runs.
            _Estado = new PantallaTactilSinConexion(this);
        }

        public void Iniciar()
        {
            Estado = new PantallaTactilSinConexion(this);
        }

        public bool EstaConectado { get { return _SocketTCP != null && _SocketTCP.Connected; } }

        public void Conectar()
        {
            // Closes any previous socket first and empties the pending buffer, so no bytes from an
            // old link mix with the new one.
            Desconectar();
            try
            {
                _SocketTCP = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult r = _SocketTCP.BeginConnect(new IPEndPoint(IPAddress.Parse(DireccionIP), PuertoTCP), null, null);
                // Waits at most 2 s. On timeout, EndConnect is skipped, Connected stays false, and
                // the error is reported.
                if (r.AsyncWaitHandle.WaitOne(2000))
                {
                    _SocketTCP.EndConnect(r);
                }
                if (!_SocketTCP.Connected)
                {
                    NotificarError("No se puede conectar con el dispositivo");
                }
            }
            catch (Exception e)
            {
                NotificarError("No se puede conectar con el dispositivo: " + e.Message);
            }
        }

        public void Desconectar()
        {
            _SocketTCP?.Close();
            _SocketTCP = null;
            _BufferTCPPendiente = new byte[0];
        }

        public void ReiniciarConexion()
        {
            Desconectar();
            Estado = new PantallaTactilSinConexion(this);
        }

        /// <summary>Sends a framed request and waits up to 10 s for one framed reply; null on timeout or no link.</summary>
        public byte[] EmitirPeticion(byte[] peticion)
        {
            if (!EstaConectado)
            {
                return null;
            }
            try
            {
                NotificadorInterfaz?.Emision("", DireccionIP, peticion);
                _SocketTCP.Send(peticion);
                // The 10 s limit covers the whole wait, however many reads it takes.
                DateTime limite = DateTime.Now.AddSeconds(10);
                byte[] buffer = new byte[2048];
                while (DateTime.Now < limite)
                {
                    // The buffer is checked before each read, so a frame already received along
                    // with an earlier reply is returned without reading again.
                    byte[] mensaje = GetMensaje();
                    if (mensaje != null)
                    {
                        NotificadorInterfaz?.Recepcion("", DireccionIP, mensaje);
                        return mensaje;
                    }
                    // Poll waits up to 100 ms (the argument is in microseconds); when there is
                    // nothing to read, the loop checks the time again.
                    if (!_SocketTCP.Poll(100000, SelectMode.SelectRead))
                    {
                        continue;
                    }
                    int n = _SocketTCP.Receive(buffer);
                    // Zero bytes means the screen closed the connection.
                    if (n == 0)
                    {
                        Desconectar();
                        return null;
                    }
                    _BufferTCPPendiente = _BufferTCPPendiente.Concat(buffer.Take(n)).ToArray();
                }
                // On timeout the connection is kept; only the communication errors caught below
                // drop it.
                NotificarError("Sobrepasado el tiempo de recepción");
            }
            catch (Exception e)
            {
                NotificarError("Error de comunicación: " + e.Message);
                Desconectar();
            }
            return null;
        }

        private byte[] GetMensaje()
        {
            // A frame ends at the first end byte, and its start is the last start byte before
            // that, so stray bytes ahead of a frame are skipped.
            int fin = Array.IndexOf(_BufferTCPPendiente, ConstructorMensajes.FinTramaTCP);
            if (fin < 0)
            {
                return null;
            }
            int inicio = Array.LastIndexOf(_BufferTCPPendiente, ConstructorMensajes.InicioTramaTCP, fin);
            byte[] mensaje = inicio < 0 ? null : _BufferTCPPendiente.Skip(inicio).Take(fin - inicio + 1).ToArray();
            _BufferTCPPendiente = _BufferTCPPendiente.Skip(fin + 1).ToArray();
            // Everything up to the end byte is discarded either way, and with no start byte the
            // search repeats on the rest. For example, with buffer [x, STX, a, ETX, STX, b], the
            // end is at 3 and the start at 1, so [STX, a, ETX] is returned and [STX, b] is kept
            // for later.
            return mensaje ?? GetMensaje();
        }

        public void MetodoPeriodico()
        {
            try
            {
                // A failing step puts the screen in the error state, and the next
                // PasarSiguienteEstado restarts the connection from there.
                _Estado.OnMetodoPeriodico();
            }
            catch (Exception e)
            {
                NotificarError("Error en " + _Estado + ": " + e.Message);
                PasarEstadoError();
            }
        }

        private static bool Vencido(EstadoPantallaTactil estado)
        {
            // Compared in UTC, so FechaNextActivacion has to be set in UTC too.
            return estado.FechaNextActivacion <= DateTime.UtcNow;
        }

        /// <summary>After connecting: clock, incidence list read and update, punches; then whichever periodic state is
        /// due (its FechaNextActivacion passed), else rest.</summary>
        public void PasarSiguienteEstado()
        {
            EstadoPantallaTactil actual = _Estado;
            // The error state always restarts the connection, and a dropped link always goes back
            // to SinConexion, before the fixed sequence is considered.
            if (actual is PantallaTactilError)
            {
                ReiniciarConexion();
            }
            else if (!EstaConectado)
            {
                Estado = new PantallaTactilSinConexion(this);
            }
            else if (actual is PantallaTactilSinConexion)
            {
                Estado = _PoniendoHora;
            }
            else if (actual == _PoniendoHora)
            {
                Estado = new PantallaTactilLeyendoIncidencias(this);
            }
            else if (actual is PantallaTactilLeyendoIncidencias)
            {
                Estado = _ActualizandoIncidencias;
            }
            else if (actual == _ActualizandoIncidencias)
            {
                Estado = _DescargandoMarcas;
            }
            else if (Vencido(_PoniendoHora))
            {
                // Once the fixed sequence has ended, a periodic state runs only when its time has
                // come, in this priority order.
                Estado = _PoniendoHora;
            }
            else if (Vencido(_ActualizandoIncidencias))
            {
                // A due incidence update starts by reading the screen's list again, because the
                // update step compares against it.
                Estado = new PantallaTactilLeyendoIncidencias(this);
            }
            else if (Vencido(_DescargandoMarcas))
            {
                Estado = _DescargandoMarcas;
            }
            else if (!(actual is PantallaTactilReposo))
            {
                // Reposo is entered once, not on every call, so it isn't reactivated or notified
                // again.
                Estado = new PantallaTactilReposo(this);
            }
        }

        public void PasarEstadoError()
        {
            Estado = new PantallaTactilError(this);
        }

        public void NotificarError(string texto)
        {
            NotificadorInterfaz?.Error("", DireccionIP, texto);
        }

        public void SetIncidenciaHW(string info)
        {
            kIncidencia incidencia = new kIncidencia(info);
            _IncidenciasHW[incidencia.Identificador] = incidencia;
        }

        public kIncidencia GetIncidenciaHW(int identificador)
        {
            kIncidencia incidencia;
            return _IncidenciasHW.TryGetValue(identificador, out incidencia) ? incidencia : null;
        }

        /// <summary>The incidence types with a code (action type 3 left out, as on the terminals) become the wanted list.</summary>
        public void IniciarProcesamientoIncidencias()
        {
            using (BDDataContext bd = new BDDataContext())
            {
                // Rows are loaded first and converted in memory; a code that isn't a number makes
                // int.Parse throw to the caller.
                _IncidenciasBD = bd.PREA_TipoIncidencias.Where(x => x.IDTipoAccion != 3 && x.Codigo != null).ToList()
                    .Select(x => new kIncidencia { Identificador = int.Parse(x.Codigo), Texto = x.Nombre, ActivarSalida = x.ActivarSalida }).ToList();
            }
            foreach (kIncidencia incidencia in _IncidenciasHW.Values)
            {
                // Every screen incidence is marked pending again so that the next pass handles the
                // whole list.
                incidencia.Procesado = false;
            }
        }

        public kIncidencia GetNextIncidenciaSinProcesarBD()
        {
            return _IncidenciasBD.FirstOrDefault(x => !x.Procesado);
        }

        public kIncidencia GetNextIncidenciaSinProcesarHW()
        {
            return _IncidenciasHW.Values.FirstOrDefault(x => !x.Procesado);
        }

        public void FinalizarProcesamientoIncidencias()
        {
            // When the update ends, the screen's list is taken to match the database list; for
            // duplicate codes, the last one is kept.
            _IncidenciasHW.Clear();
            foreach (kIncidencia incidencia in _IncidenciasBD)
            {
                _IncidenciasHW[incidencia.Identificador] = incidencia;
            }
        }

        public void IniciarDescarga()
        {
            _NumMarcas = 0;
        }

        public void FinalizarDescarga()
        {
            if (_NumMarcas > 0)
            {
                NotificadorInterfaz?.Evento("", DireccionIP, $"Descargadas {_NumMarcas} marcas");
            }
        }

        /// <summary>
        /// A punch as the terminals give it (GuardarMarcaBD): chars 4-13 the identifier (a card code, or the person's ID
        /// in hex), 14-25 yyMMddHHmmss, 28-29 the incidence code in hex. Saved as a clock-in of that person; with
        /// ExportaFichero also appended to Marcas{SufijoFicheroDescarga}.txt. False when it can't be saved.
        /// </summary>
        public bool GuardarMarca(byte[] marca)
        {
            try
            {
                string texto = new string(marca.Select(b => (char)b).ToArray());
                // Positions are zero-based, so Substring(4, 10) takes characters 4 to 13.
                string identificador = texto.Substring(4, 10);
                DateTime fecha = DateTime.ParseExact(texto.Substring(14, 12), "yyMMddHHmmss", null);
                // Two hex characters become a two-digit decimal code: "0A" gives "10" and "05"
                // gives "05", which is the form Codigo is compared in below.
                string codigo = string.Format("{0:D2}", int.Parse(texto.Substring(28, 2), System.Globalization.NumberStyles.HexNumber));
                using (BDDataContext bd = new BDDataContext())
                {
                    // A card code is tried first. Only when none matches is the identifier read as
                    // hex and taken as a person ID, so "00000004D2" becomes 1234.
                    int? idPersona = bd.VREC_Persona_Tarjetas.Where(x => x.Codigo == identificador).Select(x => x.IDPersona).FirstOrDefault();
                    if (idPersona == null)
                    {
                        int id = int.Parse(identificador, System.Globalization.NumberStyles.HexNumber);
                        idPersona = bd.PAC_Personas.Where(x => x.ID == id).Select(x => (int?)x.ID).FirstOrDefault();
                    }
                    if (idPersona == null)
                    {
                        NotificarError($"Marca de {identificador} sin persona: no se guarda");
                        // Returns true without counting or exporting the punch, so it is reported
                        // but not kept.
                        return true;
                    }
                    // An unknown incidence code is stored as a clock-in with no incidence type.
                    PREA_TipoIncidencia tipo = bd.PREA_TipoIncidencias.FirstOrDefault(x => x.Codigo == codigo);
                    bd.PREA_Fichajes.InsertOnSubmit(new PREA_Fichaje
                    {
                        IDTrabajador = idPersona.Value,
                        Fecha = fecha,
                        IDRecursoLector = Identificador,
                        IDTipoIncidencia = tipo?.ID,
                        IDTipoIdentificacion = 1
                    });
                    bd.SubmitChanges();
                }
                if (ExportaFichero)
                {
                    // Writes one line per punch: IdExterior;identifier;yyyy-MM-dd HH:mm:ss;code.
                    System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Marcas{SufijoFicheroDescarga}.txt"),
                        $"{IdExterior};{identificador};{fecha:yyyy-MM-dd HH:mm:ss};{codigo}{Environment.NewLine}");
                }
                // Counted only once saved, for the total that FinalizarDescarga reports.
                _NumMarcas++;
                NotificadorInterfaz?.Evento("", DireccionIP, $"Guardada la marca de {identificador} del {fecha}");
                return true;
            }
            catch (Exception e)
            {
                NotificarError("Error guardando marca: " + e.Message);
                // Any parse, database or file failure returns false; if only the file append
                // fails, the punch is already saved in the database.
                return false;
            }
        }
    }
}
