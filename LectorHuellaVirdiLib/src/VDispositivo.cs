/*
 * Keeps one networked fingerprint and card terminal in step with the database and downloads its
 * attendance or access records, using a state machine. Each state object is built with this
 * instance, and the EstadoDispositivo setter deactivates the old state before it activates the new
 * one. ActualizarEstadoActivo picks the next state after a step succeeds, and
 * ActualizarEstadoError drops to EstadoDesactivado. Each Solicitar method sends a request through
 * the shared VServidor data objects and sets _PendienteRespuestaDispositivo, which blocks further
 * requests until an OnRecibir handler reads the reply from those same objects. Two dictionaries
 * keyed by user id hold the terminal's and the database's permissions, and ProcesarUsuario marks
 * each entry with an action for the later removal and addition passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LectorHuellaVirdiLib
{
    /// <summary>
    /// The database hooks are virtual, and in this class they report success without storing or
    /// reading anything, so persistence comes from overriding them.
    /// </summary>
    public class VDispositivo
    {
        /// <summary>
        /// Terminal id, set by the constructor, that is passed to every VServidor request and to
        /// every notifier call.
        /// </summary>
        private int _Identificador = 0;
        private string _DireccionIP = null;
        /// <summary>
        /// Current state; change it only through the EstadoDispositivo property so that the
        /// Desactivar and Activar hooks run.
        /// </summary>
        private EstadoDispositivo _EstadoDispositivo = null;
        /// <summary>
        /// Seconds that must pass after FechaUltimaDescarga before EstadoReposo starts another
        /// record download; defaults to 10.
        /// </summary>
        private int _SegundosDescarga = 10;
        /// <summary>
        /// Pending record count from the last count reply; zero makes the sync end in
        /// EstadoDesactivado without a download.
        /// </summary>
        private int _NumRegistrosDescargar = 0;
        /// <summary>
        /// Seconds that must pass after FechaUltimaActualizacion before EstadoReposo starts a full
        /// user sync again; defaults to 300.
        /// </summary>
        private int _SegundoActualizacion = 300;
        /// <summary>
        /// Permissions as reported by the terminal, keyed by user id, and emptied at the start of
        /// each full sync.
        /// </summary>
        private Dictionary<int, VPermiso> _PermisosDispositivo = null;
        /// <summary>
        /// Permissions read from the database, keyed by user id; ProcesarUsuario and
        /// ComprobarAltaUsuarioBaseDatos walk it by index.
        /// </summary>
        private Dictionary<int, VPermiso> _PermisosBaseDatos = null;
        /// <summary>
        /// True from the moment a request is sent until its reply is handled; while it is set,
        /// every Solicitar method returns false without sending anything.
        /// </summary>
        private bool _PendienteRespuestaDispositivo = false;
        /// <summary>
        /// Counts from the last user-count reply; when both are zero the terminal list and per-user
        /// reads are skipped.
        /// </summary>
        private int _NumAdministradoresDispositivo = 0;
        private int _NumUsuariosDispositivo = 0;
        private bool _Registrado = false;
        private DateTime _FechaUltimaDescarga;
        private DateTime _FechaUltimaActualizacion;
        /// <summary>
        /// When this is null, MostrarInterfaz and MostrarEstado return without doing anything.
        /// </summary>
        private VNotificadorInterfazBasico _vNotificadorInterfaz = null;
        /// <summary>
        /// Set only by OnRecibirVersion; while it is false, OnFichajeTiempoReal returns at once.
        /// </summary>
        protected bool _DescargaTiempoReal;
        /// <summary>
        /// Chooses access over attendance: it selects which database read hook and which save hook
        /// run.
        /// </summary>
        private bool _DispositivoAccesos = false;
        /// <summary>
        /// True only after a version reply whose first six characters read AC1000, ignoring case.
        /// </summary>
        private bool _FormatoCortoTarjeta;
        /// <summary>
        /// Shared server object; its TerminalUserData, ServerUserData, AccessLogData and Virdi
        /// members carry both the requests and the replies, so the handlers read whatever reply it
        /// holds at the time they run.
        /// </summary>
        private VServidor _ServidorVirdi;

        public int Identificador { get => _Identificador; set => _Identificador = value; }
        public string DireccionIP { get => _DireccionIP; set => _DireccionIP = value; }
        public EstadoDispositivo EstadoDispositivo
        {
            get => _EstadoDispositivo;
            // The old state's Desactivar runs before the field changes and the new state's Activar
            // runs after it, so the new state is already current inside its own hook; assigning
            // null only deactivates the old state.
            set
            {
                if (_EstadoDispositivo != null) _EstadoDispositivo.Desactivar();
                _EstadoDispositivo = value;
                if (value != null) _EstadoDispositivo.Activar();
            }
        }
        public DateTime FechaUltimaDescarga { get => _FechaUltimaDescarga; set => _FechaUltimaDescarga = value; }
        public int SegundosDescarga { get => _SegundosDescarga; set => _SegundosDescarga = value; }
        public DateTime FechaUltimaActualizacion { get => _FechaUltimaActualizacion; set => _FechaUltimaActualizacion = value; }
        public int SegundoActualizacion { get => _SegundoActualizacion; set => _SegundoActualizacion = value; }
        public bool Registrado { get => _Registrado; set => _Registrado = value; }
        public VNotificadorInterfazBasico vNotificadorInterfaz { get => _vNotificadorInterfaz; set => _vNotificadorInterfaz = value; }
        public bool DispositivoAccesos { get => _DispositivoAccesos; set => _DispositivoAccesos = value; }
        public VServidor ServidorVirdi { get => _ServidorVirdi; set => _ServidorVirdi = value; }
        public bool FormatoCortoTarjeta { get => _FormatoCortoTarjeta; set => _FormatoCortoTarjeta = value; }

        /// <summary>
        /// The dictionaries are created before the first state is assigned, so they already exist
        /// when that state's Activar hook runs. Both timestamps start at the current time, so
        /// EstadoReposo waits a full interval before the first scheduled update and the first
        /// scheduled download.
        /// </summary>
        public VDispositivo(VServidor virdi, int idTerminal)
        {
            _Identificador = idTerminal;
            _ServidorVirdi = virdi;
            _PermisosDispositivo = new Dictionary<int, VPermiso>();
            _PermisosBaseDatos = new Dictionary<int, VPermiso>();
            EstadoDispositivo = new EstadoSinConectar(this);
            _FechaUltimaActualizacion = DateTime.Now;
            _FechaUltimaDescarga = DateTime.Now;
            _DescargaTiempoReal = false;
            _FormatoCortoTarjeta = false;
        }

        /// <summary>
        /// Adds or replaces by the permission's id, so a second permission with the same id
        /// overwrites the first instead of throwing.
        /// </summary>
        public virtual void SetPermisoTerminal(VPermiso permiso)
        {
            _PermisosDispositivo[permiso.Identificador] = permiso;
        }

        /// <summary>
        /// Follows the same overwrite rule as SetPermisoTerminal, for the database dictionary.
        /// </summary>
        public virtual void SetPermisoBaseDatos(VPermiso permiso)
        {
            _PermisosBaseDatos[permiso.Identificador] = permiso;
        }

        /// <summary>
        /// Removing an id that is not present does nothing.
        /// </summary>
        public virtual void EliminarPermisoTerminal(int identificador)
        {
            _PermisosDispositivo.Remove(identificador);
        }

        public virtual void EliminarPermisoBaseDatos(int identificador)
        {
            _PermisosBaseDatos.Remove(identificador);
        }

        public virtual void EliminarPermisosTerminal()
        {
            _PermisosDispositivo.Clear();
        }

        public virtual void EliminarPermisosBaseDatos()
        {
            _PermisosBaseDatos.Clear();
        }

        public virtual int GetNumPermisosDispositivo()
        {
            return _PermisosDispositivo.Count();
        }
        /// <summary>
        /// The index follows the dictionary's current enumeration order, which is copied into a new
        /// list on every call, so any add or remove can change which entry an index reaches. An
        /// index at or past the count gives null, and a negative index throws from the list
        /// indexer.
        /// </summary>
        public virtual VPermiso GetPermisoDispositivolByIndice(int indice)
        {
            if (indice >= _PermisosDispositivo.Count()) return null;
            return _PermisosDispositivo.Values.ToList()[indice];
        }

        /// <summary>
        /// Returns null for an absent id, so callers test for null instead of catching a
        /// missing-key exception.
        /// </summary>
        public virtual VPermiso GetPermisoDispositivoByIdentificador(int identificador)
        {
            if (!_PermisosDispositivo.ContainsKey(identificador)) return null;
            return _PermisosDispositivo[identificador];
        }
        public virtual int GetNumPermisosBaseDatos()
        {
            return _PermisosBaseDatos.Count();
        }
        /// <summary>
        /// Follows the same index rules as the terminal variant; the processing and addition passes
        /// step through the database dictionary with it.
        /// </summary>
        public virtual VPermiso GetPermisoBaseDatosByIndice(int indice)
        {
            if (indice >= _PermisosBaseDatos.Count()) return null;
            return _PermisosBaseDatos.Values.ToList()[indice];
        }

        public virtual VPermiso GetPermisoBaseDatosByIdentificador(int identificador)
        {
            if (!_PermisosBaseDatos.ContainsKey(identificador)) return null;
            return _PermisosBaseDatos[identificador];
        }

        /// <summary>
        /// Hands the periodic tick to the current state, which decides what to request next.
        /// </summary>
        public virtual void OnMetodoPeriodico()
        {
            if (_EstadoDispositivo != null)
            {
                _EstadoDispositivo.OnMetodoPeriodico();
            }
        }

        /// <summary>
        /// A false return, from an override, makes OnRecibirFichaje and OnFichajeTiempoReal go to
        /// the error state without logging the record.
        /// </summary>
        public virtual bool GuardarFichajeEnBaseDatos(VFichaje fichaje)
        {
            return true;
        }

        public virtual bool GuardarAccesoEnBaseDatos(VFichaje fichaje)
        {
            return true;
        }

        /// <summary>
        /// ProcesarUsuario calls this for deferred enrollments with the permission read from the
        /// terminal, so the fingerprints it holds can be stored; it does nothing in this class.
        /// </summary>
        public virtual void GuardarHuellasEnBaseDatos(VPermiso permiso)
        {

        }

        /// <summary>
        /// The return value decides whether ActualizarEnMemoriaPermisosBaseDatos advances the state
        /// or goes to the error state; in this class it returns true and leaves the just-cleared
        /// database dictionary empty.
        /// </summary>
        public virtual bool LeerPermisosPresenciaBaseDatos()
        {
            return true;
        }

        public virtual bool LeerPermisosAccesosBaseDatos()
        {
            return true;
        }

        /// <summary>
        /// Clears the pending flag so that a request left from an earlier connection cannot block
        /// new ones. An unregistered terminal only gets a warning and keeps its current state; a
        /// registered one moves to EstadoSinInicializar, which Activar later turns into a full
        /// sync.
        /// </summary>
        public void OnConectarDispositivo()
        {
            _PendienteRespuestaDispositivo = false;
            if (Registrado)
            {
                MostrarInterfaz(string.Format("Se Conecta el terminal {0} con IP {1}", _Identificador, _DireccionIP));
            }
            else
            {
                MostrarInterfaz(string.Format("Se conecta el terminal {0} con IP {1}. NO ESTA REGISTRADO. ", _Identificador, _DireccionIP));
            }
            if (Registrado)
            {
                EstadoDispositivo = new EstadoSinInicializar(this);
            }
        }

        /// <summary>
        /// Reply to SolicitarNumeroUsuariosDispositivo: stores both counts, which
        /// ActualizarEstadoActivo reads next to decide whether to read the terminal's user list.
        /// </summary>
        public void OnRecibirNumeroUsuarios(int numAdministradores, int numUsuarios)
        {
            MostrarInterfaz(string.Format("En el terminal hay de alta {0} usuarios y {1} administradores", numUsuarios, numAdministradores));
            _NumAdministradoresDispositivo = numAdministradores;
            _NumUsuariosDispositivo = numUsuarios;
            _PendienteRespuestaDispositivo = false;
            ActualizarEstadoActivo();
        }

        /// <summary>
        /// Called once for each user in the list reply. A nonzero ErrorCode goes straight to the
        /// error state. Each call stores a partial permission holding only the three method flags;
        /// OnRecibirUsuarioDispositivo later replaces it with the full record.
        /// </summary>
        public void OnRecibirListaUsuariosDispositivo()
        {
            if(ServidorVirdi.TerminalUserData.ErrorCode!=0)
            {
                ActualizarEstadoError();
                return;
            }
            VPermiso permission = new VPermiso();
            permission.Identificador = ServidorVirdi.TerminalUserData.UserID;
            permission.UsarHuella = ServidorVirdi.TerminalUserData.IsFinger != 0;
            permission.UsarTarjeta = ServidorVirdi.TerminalUserData.IsCard != 0;
            permission.UsarPassword = ServidorVirdi.TerminalUserData.IsPassword != 0;

            MostrarInterfaz(string.Format("UserID: {0}", ServidorVirdi.TerminalUserData.UserID));
            if (permission.UsarHuella)
            {
                MostrarInterfaz(string.Format("Usa huella para identificarse"));
            }
            if (permission.UsarTarjeta)
            {
                for (int b = 0; b < ServidorVirdi.TerminalUserData.CardNumber; ++b)
                {
                    // Codes longer than 10 characters are cut to their first 10 for display; for
                    // example, ABCDEF123456 is shown as ABCDEF1234.
                    string card = ServidorVirdi.TerminalUserData.get_RFID(b);
                    if (card.Length > 10) card = card.Substring(0, 10);
                    MostrarInterfaz(string.Format("Usa tarjeta RFID {0} para identificarse", card));
                }
            }
            if (permission.UsarPassword)
            {
                MostrarInterfaz(string.Format("Usa password/pin para identificarse"));
            }
            // Uses indexer assignment, so a repeated user id replaces the earlier entry instead of
            // throwing.
            _PermisosDispositivo[permission.Identificador]=permission;
            // The batch ends when the current index equals the total; only then is the pending
            // flag cleared and the state advanced to the per-user read.
            if(ServidorVirdi.TerminalUserData.CurrentIndex== ServidorVirdi.TerminalUserData.TotalNumber)
            {
                _PendienteRespuestaDispositivo = false;
                ActualizarEstadoActivo();
            }
        }

        /// <summary>
        /// Reply to SolicitarUsuarioDispositivo: builds the full permission (admin flag, method
        /// flags, cards, fingerprint samples, password) from TerminalUserData so that
        /// ProcesarUsuario compares against complete data.
        /// </summary>
        public virtual void OnRecibirUsuarioDispositivo()
        {
            try
            {
                VPermiso permission = new VPermiso();
                permission.Identificador = ServidorVirdi.TerminalUserData.UserID;
                // The permission is stored before its fields are filled, and the same object is
                // then filled in place, so an exception partway through leaves a partly filled
                // entry in the dictionary.
                _PermisosDispositivo[permission.Identificador] = permission;
                permission.EsAdministrador = (ServidorVirdi.TerminalUserData.IsAdmin != 0);
                if (!(permission.EsAdministrador))
                {
                    MostrarInterfaz(string.Format("Se ha recibido informacion del USUARIO {0}", permission.Identificador));
                }
                else
                {
                    MostrarInterfaz(string.Format("Se ha recibido informacion del ADMINISTRADOR {0}", permission.Identificador));
                }
                permission.UsarTodosIndicados = (ServidorVirdi.TerminalUserData.IsAndOperation != 0);
                permission.UsarTarjeta = (ServidorVirdi.TerminalUserData.IsCard != 0);
                permission.UsarPassword = (ServidorVirdi.TerminalUserData.IsPassword != 0);
                permission.UsarHuella = (ServidorVirdi.TerminalUserData.IsFinger != 0);
                if (permission.UsarTarjeta)
                {
                    for (int b = 0; b < ServidorVirdi.TerminalUserData.CardNumber; ++b)
                    {
                        // Codes are uppercased and kept to at most 10 characters before they are
                        // stored, so CompararTarjetas sees terminal codes in that form.
                        string card = ServidorVirdi.TerminalUserData.get_RFID(b).ToUpper();
                        if (card.Length > 10) card = card.Substring(0, 10);
                        MostrarInterfaz(string.Format("Se ha recibido informacion desde el dispositivo de la tarjeta {0}", card));
                        permission.CodigosTarjetas.Add(card);

                    }
                }
                if (permission.UsarHuella)
                {
                    // Every finger is read with the same SampleNumber count of samples, and the
                    // sample data is fetched by finger id rather than by position in the list.
                    int numHuellas = ServidorVirdi.TerminalUserData.TotalFingerCount;
                    int numMuestrasPorHuella = ServidorVirdi.TerminalUserData.SampleNumber;
                    MostrarInterfaz(string.Format("En el dispositivo hay {0} huellas por {1}", numHuellas, numMuestrasPorHuella));
                    List<int> listaIdHuellas = new List<int>();
                    for (int b = 0; b < numHuellas; ++b)
                    {
                        listaIdHuellas.Add(ServidorVirdi.TerminalUserData.get_FingerID(b));
                    }
                    List<VPermiso.Huella> listaHuellas;
                    permission.Huellas = listaHuellas = new List<VPermiso.Huella>();
                    foreach (int idHuella in listaIdHuellas)
                    {

                        VPermiso.Huella huella = new VPermiso.Huella();
                        listaHuellas.Add(huella);
                        huella.IdDedo = idHuella;
                        // For example, 2 fingers with SampleNumber 2 give 2 Huella entries of 2
                        // samples each, which meets the minimum of two samples that
                        // SolicitarAltaUsuarioDispositivo needs to send a finger back.
                        for (int m = 0; m < numMuestrasPorHuella; ++m)
                        {
                            VPermiso.SampleHuella sample = new VPermiso.SampleHuella();
                            huella.ListaSampleHuella.Add(sample);
                            sample.TamDatos = ServidorVirdi.TerminalUserData.get_FPSampleDataLength(idHuella, m);
                            sample.Datos = (byte[])ServidorVirdi.TerminalUserData.get_FPSampleData(idHuella, m);
                        }
                    }
                }
                if (permission.UsarPassword)
                {
                    permission.Password = ServidorVirdi.TerminalUserData.Password;
                }
                // The sort does not affect CompararTarjetas, which ignores order; it only fixes
                // the order of the stored list and of the log lines below.
                permission.CodigosTarjetas = permission.CodigosTarjetas.OrderBy(x => x).ToList();
                MostrarInterfaz("Usuario: " + permission.Identificador.ToString());
                if (permission.UsarTarjeta)
                {
                    for (int b = 0; b< permission.CodigosTarjetas.Count; ++b)
                    {
                        MostrarInterfaz(string.Format("Usa tarjeta RFID {0}", permission.CodigosTarjetas[b]));
                    }
                }
                if (permission.UsarPassword)
                {
                    MostrarInterfaz("Usa el password ****");
                }
                if (permission.UsarHuella)
                {
                    MostrarInterfaz(string.Format("Almacenadas en memoria {0} huella/s", permission.Huellas.Count));
                }
                // Clears the pending flag. Unlike the list handler, this does not call
                // ActualizarEstadoActivo.
                _PendienteRespuestaDispositivo = false;
            }
            catch (Exception ex)
            {
                // A failure while reading the reply is only reported to the notifier; no error
                // state is entered here.
                MostrarInterfaz("Se ha producido una excepcion recibiendo informacion de un usuario de dispotivo");
                MostrarInterfaz(ex.Message);
            }
        }

        /// <summary>
        /// Reply to SolicitarAltaUsuarioDispositivo, checked against ServerUserData.ErrorCode. On
        /// success, the database permission is marked as done and the same object becomes the
        /// terminal entry, so both dictionaries then share one instance. An id missing from the
        /// database dictionary is only logged.
        /// </summary>
        public virtual void OnRecibirAltaUsuarioDispositivo(int idUsuario)
        {
            _PendienteRespuestaDispositivo = false;
            if(ServidorVirdi.ServerUserData.ErrorCode!=0)
            {
                MostrarInterfaz(string.Format("Error dando de alta al usuario {0} ", idUsuario));
                ActualizarEstadoError();
                return;
            }
            MostrarInterfaz(string.Format("Se ha dado de alta correctamente al usuario {0} ", idUsuario));
            if (!_PermisosBaseDatos.ContainsKey(idUsuario)) return;
            _PermisosBaseDatos[idUsuario].Accion = VPermiso.TipoAccion.NoHacerNada;
            _PermisosDispositivo[idUsuario] = _PermisosBaseDatos[idUsuario];
        }

        /// <summary>
        /// Reply to SolicitarBajaUsuarioDispositivo: on success the id leaves the terminal
        /// dictionary, and an id that is already absent is ignored.
        /// </summary>
        public virtual void OnRecibirBajaUsuarioDispositivo(int idUsuario)
        {
            _PendienteRespuestaDispositivo = false;
            if (ServidorVirdi.TerminalUserData.ErrorCode != 0)
            {
                MostrarInterfaz(string.Format("Error dando de baja al usuario {0} ", idUsuario));
                ActualizarEstadoError();
                return;
            }
            MostrarInterfaz(string.Format("Se ha dado de baja correctamente al usuario {0} ", idUsuario));
            if (!_PermisosDispositivo.ContainsKey(idUsuario)) return;
            _PermisosDispositivo.Remove(idUsuario);
        }

        /// <summary>
        /// Reply to SolicitarNumeroRegistros: the stored count decides whether
        /// EstadoLeyendoNumeroRegistros moves on to downloading or straight to EstadoDesactivado.
        /// </summary>
        public virtual void OnRecibirNumeroFichajesSinDescargar(int numRegistros)
        {
            MostrarInterfaz(string.Format("Pendiente descargar {0} registros", numRegistros));
            _NumRegistrosDescargar = numRegistros;
            _PendienteRespuestaDispositivo = false;
            ActualizarEstadoActivo();
        }

        /// <summary>
        /// Called for each record of a log download. A failed authentication is only logged; an
        /// authorized one becomes a VFichaje saved through the access or attendance hook. A failed
        /// save goes to the error state and returns before the end-of-batch check.
        /// </summary>
        public virtual void OnRecibirFichaje()
        {
            if (ServidorVirdi.AccessLogData.IsAuthorized == 0)
            {
                MostrarInterfaz(string.Format("Leida una autentificacion fallida por {2}. {0} de {1}", ServidorVirdi.AccessLogData.CurrentIndex, ServidorVirdi.AccessLogData.TotalNumber, ServidorVirdi.AccessLogData.AuthResult));
            }
            else
            {

                string message = string.Format("Autentificacion correcta. {0} de {1}", ServidorVirdi.AccessLogData.CurrentIndex, ServidorVirdi.AccessLogData.TotalNumber);
                VFichaje fichaje = new VFichaje();
                fichaje.IdLector = Identificador;
                fichaje.IdTrabajador = ServidorVirdi.AccessLogData.UserID;
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot read; nothing in this method catches it.
                fichaje.Fecha = DateTime.Parse(ServidorVirdi.AccessLogData.DateTime);

                // Types 0, 1 and 2 all map to fingerprint. Any value outside 0 to 4 leaves
                // ModoIdentificacion at its default and adds nothing to the message.
                switch (ServidorVirdi.AccessLogData.AuthType)
                {
                    case 0:
                    case 1:
                    case 2:
                        {
                            fichaje.ModoIdentificacion = VFichaje.TipoModoIdentificacion.PorHuella;
                            message += ".Por huella";
                        }
                        break;
                    case 3:
                        {
                            fichaje.ModoIdentificacion = VFichaje.TipoModoIdentificacion.PorTarjeta;
                            message += ".Por tarjeta";
                        }
                        break;
                    case 4:
                        {
                            fichaje.ModoIdentificacion = VFichaje.TipoModoIdentificacion.PorPassword;
                            message += ".Por password";
                        }
                        break;
                }
                // Modes 1 to 5 map to fixed incidences: 3 means no key pressed, and 4 and 5 map to
                // F3 and F4.
                switch (ServidorVirdi.AccessLogData.AuthMode)
                {
                    case 1:
                        {
                            fichaje.Incidencia = VFichaje.TipoIncidencia.F1;
                            message += ".Se ha pulsado F1";
                        }
                        break;
                    case 2:
                        {
                            fichaje.Incidencia = VFichaje.TipoIncidencia.F2;
                            message += ".Se ha pulsado F2";
                        }
                        break;
                    case 3:
                        {
                            fichaje.Incidencia = VFichaje.TipoIncidencia.Ninguna;
                            message += ".No Se ha pulsado ninguna opción";
                        }
                        break;
                    case 4:
                        {
                            fichaje.Incidencia = VFichaje.TipoIncidencia.F3;
                            message += ".Se ha pulsado F3";
                        }
                        break;
                    case 5:
                        {

                            fichaje.Incidencia = VFichaje.TipoIncidencia.F4;
                            message += ".Se ha pulsado F4";
                        }
                        break;
                    default:
                        {
                            // Modes 101 to 140 map onto consecutive values starting at Ext1; for
                            // example, 105 gives numFuncion 5 and Ext1 + 4. Any other mode leaves
                            // Incidencia at its default.
                            if (ServidorVirdi.AccessLogData.AuthMode > 100 && ServidorVirdi.AccessLogData.AuthMode < 141)
                            {
                                int numFuncion = ServidorVirdi.AccessLogData.AuthMode - 100;
                                message += ".Se ha pulsado ExtTipo" + numFuncion;
                                fichaje.Incidencia = (VFichaje.TipoIncidencia)(VFichaje.TipoIncidencia.Ext1 + (ServidorVirdi.AccessLogData.AuthMode - 101));
                            }
                        }
                        break;
                }
                // DispositivoAccesos picks the hook that stores the record and the suffix added to
                // the log line.
                if (DispositivoAccesos)
                {
                    if (!GuardarAccesoEnBaseDatos(fichaje))
                    {
                        ActualizarEstadoError();
                        return;
                    }
                    message += ".ACCESOS";
                }
                else
                {
                    if (!GuardarFichajeEnBaseDatos(fichaje))
                    {
                        ActualizarEstadoError();
                        return;
                    }
                    message += ".PRESENCIA";
                }
                MostrarInterfaz(message);
            }
            // Reached for failed authentications too, so a batch whose last record failed still
            // completes. From EstadoDescargandoLog, ActualizarEstadoActivo moves on to
            // EstadoDesactivado.
            if (ServidorVirdi.AccessLogData.CurrentIndex == ServidorVirdi.AccessLogData.TotalNumber)
            {
                _PendienteRespuestaDispositivo = false;
                ActualizarEstadoActivo();
            }
        }
        /// <summary>
        /// Handles a record sent as it happens, using the same mapping as OnRecibirFichaje. There
        /// is no batch here, so the pending flag and the state are never changed unless a save
        /// fails.
        /// </summary>
        public virtual void OnFichajeTiempoReal()
        {
            if (!_DescargaTiempoReal) return;

            if (ServidorVirdi.AccessLogData.IsAuthorized == 0)
            {
                MostrarInterfaz(string.Format("Leida una autentificacion fallida por {2}. {0} de {1}", ServidorVirdi.AccessLogData.CurrentIndex, ServidorVirdi.AccessLogData.TotalNumber, ServidorVirdi.AccessLogData.AuthResult));
            }
            else
            {

                string message = string.Format("Autentificacion correcta. {0} de {1}", ServidorVirdi.AccessLogData.CurrentIndex, ServidorVirdi.AccessLogData.TotalNumber);
                VFichaje fichaje = new VFichaje();
                fichaje.IdLector = Identificador;
                fichaje.IdTrabajador = ServidorVirdi.AccessLogData.UserID;
                fichaje.Fecha = DateTime.Parse(ServidorVirdi.AccessLogData.DateTime);

                switch (ServidorVirdi.AccessLogData.AuthType)
                {
                    case 0:
                    case 1:
                    case 2:
                        {
                            fichaje.ModoIdentificacion = VFichaje.TipoModoIdentificacion.PorHuella;
                            message += ".Por huella";
                        }
                        break;
                    case 3:
                        {
                            fichaje.ModoIdentificacion = VFichaje.TipoModoIdentificacion.PorTarjeta;
                            message += ".Por tarjeta";
                        }
                        break;
                    case 4:
                        {
                            fichaje.ModoIdentificacion = VFichaje.TipoModoIdentificacion.PorPassword;
                            message += ".Por password";
                        }
                        break;
                }
                switch (ServidorVirdi.AccessLogData.AuthMode)
                {
                    case 1:
                        {
                            fichaje.Incidencia = VFichaje.TipoIncidencia.F1;
                            message += ".Se ha pulsado F1";
                        }
                        break;
                    case 2:
                        {
                            fichaje.Incidencia = VFichaje.TipoIncidencia.F2;
                            message += ".Se ha pulsado F2";
                        }
                        break;
                    case 3:
                        {
                            fichaje.Incidencia = VFichaje.TipoIncidencia.Ninguna;
                            message += ".No Se ha pulsado ninguna opción";
                        }
                        break;
                    case 4:
                        {
                            fichaje.Incidencia = VFichaje.TipoIncidencia.F3;
                            message += ".Se ha pulsado F3";
                        }
                        break;
                    case 5:
                        {

                            fichaje.Incidencia = VFichaje.TipoIncidencia.F4;
                            message += ".Se ha pulsado F4";
                        }
                        break;
                    default:
                        {
                            if (ServidorVirdi.AccessLogData.AuthMode > 100 && ServidorVirdi.AccessLogData.AuthMode < 141)
                            {
                                int numFuncion = ServidorVirdi.AccessLogData.AuthMode - 100;
                                message += ".Se ha pulsado ExtTipo" + numFuncion;
                                fichaje.Incidencia = (VFichaje.TipoIncidencia)(VFichaje.TipoIncidencia.Ext1 + (ServidorVirdi.AccessLogData.AuthMode - 101));
                            }
                        }
                        break;
                }

                if (DispositivoAccesos)
                {
                    if (!GuardarAccesoEnBaseDatos(fichaje))
                    {
                        ActualizarEstadoError();
                        return;
                    }
                    message += ".ACCESOS";
                }
                else
                {
                    if (!GuardarFichajeEnBaseDatos(fichaje))
                    {
                        ActualizarEstadoError();
                        return;
                    }
                    message += ".PRESENCIA";
                }
                MostrarInterfaz(message);
            }
        }

        /// <summary>
        /// The model is taken from the first six characters of the version text and compared
        /// ignoring case. Null, empty or shorter text turns both features off. For example, a
        /// version starting with ac6000 enables real-time records, while one starting with AC1000
        /// sets the short card format and leaves real-time records off.
        /// </summary>
        public virtual void OnRecibirVersion(int clienteID, string version)
        {
            if(string.IsNullOrEmpty(version))
            {
                _DescargaTiempoReal = false;
                _FormatoCortoTarjeta = false;
                return;
            }
            if(version.Length<6)
            {
                _DescargaTiempoReal = false;
                _FormatoCortoTarjeta = false;
                return;
            }
            string modelo = version.Substring(0, 6);
            _DescargaTiempoReal = (modelo.ToUpper() == "AC6000" || modelo.ToUpper() == "AC1100" || (modelo.ToUpper() == "AC5100"));
            if (_DescargaTiempoReal)
            {
                MostrarInterfaz("******************************");
                MostrarInterfaz("* LA DESCARGA EN TIEMPO REAL *");
                MostrarInterfaz("******************************");
            }
            _FormatoCortoTarjeta = (modelo.ToUpper() == "AC1000");
        }

        /// <summary>
        /// Starts a full sync. The terminal dictionary is emptied first so that it is rebuilt only
        /// from the replies that follow; the count arrives in OnRecibirNumeroUsuarios.
        /// </summary>
        public virtual bool SolicitarNumeroUsuariosDispositivo()
        {
            if (_PendienteRespuestaDispositivo) return false;
            MostrarInterfaz("SOLICITAR NUMERO DE USUARIOS AL DISPOSITIVO");
            _PermisosDispositivo.Clear();
            ServidorVirdi.TerminalUserData.GetUserCountFromTerminal(0, Identificador);
            _PendienteRespuestaDispositivo = true;
            return true;
        }

        /// <summary>
        /// The replies arrive one user at a time in OnRecibirListaUsuariosDispositivo.
        /// </summary>
        public virtual bool SolicitarListaUsuariosDispositivo()
        {
            if (_PendienteRespuestaDispositivo) return false;
            MostrarInterfaz("SOLICITAR LA LISTA DE USUARIOS AL DISPOSITIVO");
            ServidorVirdi.TerminalUserData.GetUserInfoListFromTerminal(0, Identificador);
            _PendienteRespuestaDispositivo = true;
            return true;
        }

        /// <summary>
        /// After sending, a nonzero Virdi.ErrorCode means no reply is awaited: the flag stays
        /// clear, the device goes to the error state and the method returns false.
        /// </summary>
        public virtual bool SolicitarUsuarioDispositivo(int idUsuario)
        {
            if (_PendienteRespuestaDispositivo) return false;
            MostrarInterfaz(string.Format("SOLICITAR AL DISPOSITIVO INFORMACION DEL USUARIO {0}", idUsuario));
            ServidorVirdi.TerminalUserData.GetUserDataFromTerminal(0, _Identificador, idUsuario);
            if (ServidorVirdi.Virdi.ErrorCode != 0)
            {
                ActualizarEstadoError();
                return false;
            }
            _PendienteRespuestaDispositivo = true;
            return true;
        }

        /// <summary>
        /// Fills ServerUserData from the permission after InitUserData and sends it; the reply
        /// arrives in OnRecibirAltaUsuarioDispositivo.
        /// </summary>
        public virtual bool SolicitarAltaUsuarioDispositivo(VPermiso permiso)
        {
            if (_PendienteRespuestaDispositivo) return false;
            MostrarInterfaz(string.Format("SOLICITAR ALTA DEL USUARIO {0}", permiso.Identificador));
            ServidorVirdi.ServerUserData.InitUserData();
            ServidorVirdi.ServerUserData.UserID = permiso.Identificador;
            ServidorVirdi.ServerUserData.UniqueID = permiso.Identificador.ToString();
            ServidorVirdi.ServerUserData.UserName = "";
            ServidorVirdi.ServerUserData.IsAdmin = permiso.EsAdministrador ? 1 : 0;
            // IsIdentify is 0 when all of the selected methods are required together, and 1
            // otherwise.
            if (permiso.UsarTodosIndicados)
                ServidorVirdi.ServerUserData.IsIdentify = 0;
            else
                ServidorVirdi.ServerUserData.IsIdentify = 1;
            ServidorVirdi.ServerUserData.IsFace1toN = 0;
            ServidorVirdi.ServerUserData.AuthType = 0;
            // Each boolean becomes 0 or 1; the third and sixth arguments are always 0.
            ServidorVirdi.ServerUserData.SetAuthType(Convert.ToInt32(permiso.UsarTodosIndicados), Convert.ToInt32(permiso.UsarHuella), Convert.ToInt32(false), Convert.ToInt32(permiso.UsarPassword), Convert.ToInt32(permiso.UsarTarjeta), Convert.ToInt32(false));
            if (permiso.UsarTarjeta)
            {
                for (int b = 0; b < permiso.CodigosTarjetas.Count; b++)
                {
                    // The first card is sent with 1 and every later card with 0.
                    if (b == 0)
                    {
                        ServidorVirdi.ServerUserData.SetCardData(1, permiso.CodigosTarjetas[b]);
                    }
                    else
                    {
                        ServidorVirdi.ServerUserData.SetCardData(0, permiso.CodigosTarjetas[b]);
                    }
                    MostrarInterfaz(string.Format("La tarjeta {0} tiene el codigo {1}", b, permiso.CodigosTarjetas[b]));
                }
            }
            if (permiso.UsarPassword)
            {
                ServidorVirdi.ServerUserData.Password = permiso.Password;
                MostrarInterfaz("El password del permiso ****");
            }
            if (permiso.UsarHuella)
            {
                ServidorVirdi.ServerUserData.IsCheckSimilarFinger = 0;
                // Only fingers with at least two samples are sent, using samples 0 and 1 and the
                // length of sample 0. cont is 1 for the first finger sent and 0 for later ones.
                // For example, with fingers of 3, 1 and 2 samples, the first is sent with 1, the
                // second is skipped and the third is sent with 0.
                if (permiso.Huellas.Count != 0)
                {
                    int cont = 1;
                    MostrarInterfaz(string.Format("El permiso tiene asociadas {0} huellas", permiso.Huellas.Count));
                    for (int i = 0; i < permiso.Huellas.Count; i++)
                    {
                        VPermiso.Huella huella = permiso.Huellas[i];
                        if (huella.ListaSampleHuella.Count < 2)
                        {
                            MostrarInterfaz(string.Format("La huella {0} no se da de alta porque no tiene 2 samples", i));
                            continue;
                        }
                        ServidorVirdi.ServerUserData.SetFPSampleData(cont, 400, huella.ListaSampleHuella[0].TamDatos, huella.ListaSampleHuella[0].Datos, huella.ListaSampleHuella[1].Datos);
                        MostrarInterfaz(string.Format("La huella {0} se da de alta con 2 samples", i));
                        cont = 0;
                    }
                }
            }
            // If the send reports a nonzero error, no reply is awaited and the device goes to the
            // error state.
            ServidorVirdi.ServerUserData.AddUserToTerminal(1, _Identificador, 1);
            if (ServidorVirdi.Virdi.ErrorCode != 0)
            {
                MostrarInterfaz(string.Format("ERROR {0} AL SOLICITAR EL ALTA DEL USUARIO", ServidorVirdi.ServerUserData.ErrorCode));
                ActualizarEstadoError();
                return false;
            }
            _PendienteRespuestaDispositivo = true;
            return true;
        }

        /// <summary>
        /// The reply arrives in OnRecibirBajaUsuarioDispositivo, which removes the id from the
        /// terminal dictionary.
        /// </summary>
        public virtual bool SolicitarBajaUsuarioDispositivo(int idUsuario)
        {
            if (_PendienteRespuestaDispositivo) return false;
            MostrarInterfaz(string.Format("SOLICITAR BAJA DEL USUARIO {0}", idUsuario));
            ServidorVirdi.TerminalUserData.DeleteUserFromTerminal(0, Identificador, idUsuario);
            if (ServidorVirdi.Virdi.ErrorCode != 0)
            {
                ActualizarEstadoError();
                return false;
            }
            _PendienteRespuestaDispositivo = true;
            return true;
        }

        /// <summary>
        /// The reply arrives in OnRecibirNumeroFichajesSinDescargar.
        /// </summary>
        public virtual bool SolicitarNumeroRegistros()
        {
            if (_PendienteRespuestaDispositivo) return false;
            MostrarInterfaz("SOLICITAR NUMERO DE REGISTROS PENDIENTE DESCARGA");
            ServidorVirdi.AccessLogData.GetAccessLogCountFromTerminal(0, Identificador, 0);
            if (ServidorVirdi.Virdi.ErrorCode != 0)
            {
                MostrarInterfaz(string.Format("Error {0} accediendo al número de registros pendientes de descarga del lector", ServidorVirdi.Virdi.ErrorCode, Identificador));
                ActualizarEstadoError();
                return false;
            }
            _PendienteRespuestaDispositivo = true;
            return true;
        }

        /// <summary>
        /// The records then arrive one at a time in OnRecibirFichaje, and the last one ends the
        /// download.
        /// </summary>
        public virtual bool SolicitarLog()
        {
            if (_PendienteRespuestaDispositivo) return false;
            MostrarInterfaz("SOLICITAR REGISTROS PENDIENTE DE DESCARGA");
            ServidorVirdi.AccessLogData.GetAccessLogFromTerminal(0, Identificador, 0);
            if (ServidorVirdi.Virdi.ErrorCode != 0)
            {
                MostrarInterfaz(string.Format("Error {0} accediendo al número de registros pendientes de descarga del lector", ServidorVirdi.Virdi.ErrorCode, Identificador));
                ActualizarEstadoError();
                return false;
            }
            Console.WriteLine("Solicitados los registros pendientes de descarga");
            _PendienteRespuestaDispositivo = true;
            return true;
        }

        /// <summary>
        /// Sets the default marks before any comparison: every terminal entry is to be removed and
        /// every database entry is to be added. ProcesarUsuario then changes the marks of users
        /// that match.
        /// </summary>
        private void IniciarProcesamientoUsuarios()
        {
            foreach (VPermiso permiso in _PermisosDispositivo.Values)
            {
                permiso.Accion = VPermiso.TipoAccion.DarBaja;
            }
            foreach (VPermiso permiso in _PermisosBaseDatos.Values)
            {
                permiso.Accion = VPermiso.TipoAccion.DarAlta;
            }
        }

        /// <summary>
        /// True when some sample of permiso has the same length and the same bytes over that
        /// length. A sample with TamDatos 0 matches any stored sample whose length is also 0.
        /// </summary>
        private bool EstaHuella(VPermiso.SampleHuella sample, VPermiso permiso)
        {
            foreach (VPermiso.Huella huella in permiso.Huellas)
            {
                foreach (VPermiso.SampleHuella samplePermiso in huella.ListaSampleHuella)
                {
                    // When the lengths differ, the sample is skipped without comparing any bytes.
                    if (sample.TamDatos != samplePermiso.TamDatos) continue;
                    int i = 0;
                    for (i = 0; i < sample.TamDatos; ++i)
                    {
                        if (sample.Datos[i] != samplePermiso.Datos[i])
                        {
                            break;
                        }
                    }
                    // i reaches TamDatos only when no byte differed.
                    if (i >= sample.TamDatos)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Requires the same number of fingers, and every sample of permisoA to appear byte for
        /// byte somewhere in permisoB, under any finger. Only permisoA's samples are searched for.
        /// </summary>
        public virtual bool CompararHuellas(VPermiso permisoA, VPermiso permisoB)
        {
            if (permisoA.Huellas.Count != permisoB.Huellas.Count) return false;
            foreach (VPermiso.Huella huella in permisoA.Huellas)
            {
                foreach (VPermiso.SampleHuella sample in huella.ListaSampleHuella)
                {
                    if (!EstaHuella(sample, permisoB))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Requires the same count, and each code of permisoA to be present in permisoB; order does
        /// not matter, so A,B equals B,A.
        /// </summary>
        public virtual bool CompararTarjetas(VPermiso permisoA, VPermiso permisoB)
        {
            if (permisoA.CodigosTarjetas.Count != permisoB.CodigosTarjetas.Count) return false;
            foreach (string codigoA in permisoA.CodigosTarjetas)
            {
                if (permisoB.CodigosTarjetas.FirstOrDefault(x => x == codigoA) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Index 0 first resets every mark, so a pass must start at 0. An index past the end
        /// advances the state to the removal pass.
        /// </summary>
        public virtual void ProcesarUsuario(int indiceUsuario)
        {
            if (indiceUsuario == 0)
            {
                IniciarProcesamientoUsuarios();
            }
            if (indiceUsuario >= GetNumPermisosBaseDatos())
            {
                ActualizarEstadoActivo();
                return;
            }
            VPermiso permisoBaseDatos = GetPermisoBaseDatosByIndice(indiceUsuario);
            if (permisoBaseDatos == null)
            {
                ActualizarEstadoActivo();
                return;
            }
            MostrarInterfaz(string.Format("Se procesa el usuario {0}", permisoBaseDatos.Identificador));
            VPermiso permisoDispositivo = GetPermisoDispositivoByIdentificador(permisoBaseDatos.Identificador);
            // The user is not on the terminal, so a permission that is not a deferred enrollment
            // is marked for addition here.
            if (permisoDispositivo == null)
            {
                if (!permisoBaseDatos.EsAltaDiferida)
                {
                    permisoBaseDatos.Accion = VPermiso.TipoAccion.DarAlta;
                    MostrarInterfaz("Se va a dar de alta porque no lo está");
                }
                return;
            }
            if (permisoDispositivo != null)
            {
                bool usarHuella = permisoBaseDatos.UsarHuella;
                bool usarTarjeta = permisoBaseDatos.UsarTarjeta;
                bool usarPassword = permisoBaseDatos.UsarPassword;
                bool usarTodos = permisoBaseDatos.UsarTodosIndicados;
                // Methods are normalized before comparing: cards with no codes and an empty
                // password count as unused, and requiring all methods only holds when at least two
                // remain. For example, fingerprint plus cards without codes with all required
                // gives numIndicados 1, so usarTodos becomes false.
                if (usarTarjeta && permisoBaseDatos.CodigosTarjetas.Count() == 0)
                {
                    usarTarjeta = false;
                }
                if (usarPassword && string.IsNullOrEmpty(permisoBaseDatos.Password))
                {
                    usarPassword = false;
                }
                if (usarTodos)
                {
                    int numIndicados = 0;
                    if (usarTarjeta) ++numIndicados;
                    if (usarPassword) ++numIndicados;
                    if (usarHuella) ++numIndicados;
                    usarTodos = (numIndicados >= 2);
                }
                // The normalized flags are written back into the database permission, so a later
                // addition request sends them too.
                permisoBaseDatos.UsarHuella = usarHuella;
                permisoBaseDatos.UsarTarjeta = usarTarjeta;
                permisoBaseDatos.UsarPassword = usarPassword;
                permisoBaseDatos.UsarTodosIndicados = usarTodos;
                // Any difference in methods re-sends the whole user: the terminal entry is kept
                // out of the removal pass and the database entry is re-added.
                if (permisoDispositivo.UsarHuella != permisoBaseDatos.UsarHuella
                        || permisoDispositivo.UsarPassword != permisoBaseDatos.UsarPassword
                        || permisoDispositivo.UsarTarjeta != permisoBaseDatos.UsarTarjeta
                        || permisoDispositivo.UsarTodosIndicados != permisoBaseDatos.UsarTodosIndicados
                    )
                {
                    MostrarInterfaz("Se va a modificar por un cambio en el modo de identificacion");
                    permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                    permisoBaseDatos.Accion = VPermiso.TipoAccion.DarAlta;
                    return;
                }
                bool modificarPermiso = false;
                // A change in the admin flag also re-sends the user and skips the fingerprint,
                // card and password checks.
                if (permisoBaseDatos.EsAdministrador != permisoDispositivo.EsAdministrador)
                {
                    modificarPermiso = true;
                    MostrarInterfaz("Se va a modificar los permisos por un cambio en EsAdministrador");
                    permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                    permisoBaseDatos.Accion = VPermiso.TipoAccion.DarAlta;
                }
                if (!modificarPermiso)
                {
                    if (permisoBaseDatos.UsarHuella)
                    {
                        // For a deferred enrollment the terminal is the source: its fingerprints,
                        // if it has any, are passed to GuardarHuellasEnBaseDatos, and nothing is
                        // sent in either direction.
                        if (permisoBaseDatos.EsAltaDiferida)
                        {
                            if (permisoDispositivo.Huellas.Count != 0)
                            {
                                MostrarInterfaz("Es un alta diferida y se guarda la huella en la base de datos");
                                GuardarHuellasEnBaseDatos(permisoDispositivo);
                            }
                            permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                            permisoBaseDatos.Accion = VPermiso.TipoAccion.NoHacerNada;
                        }
                        else
                        {
                            // Searches the database samples in the terminal permission; a mismatch
                            // re-sends the user.
                            if (!CompararHuellas(permisoBaseDatos, permisoDispositivo))
                            {
                                modificarPermiso = true;
                                MostrarInterfaz("Se va a modificar los permisos por un cambio en la informacion de las huellas");

                                permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                                permisoBaseDatos.Accion = VPermiso.TipoAccion.DarAlta;
                            }
                            else
                            {
                                permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                                permisoBaseDatos.Accion = VPermiso.TipoAccion.NoHacerNada;
                            }
                        }
                    }
                }
                // Each later check runs only while no change has been found, so the first
                // difference decides; a match sets both marks to NoHacerNada.
                if (!modificarPermiso)
                {
                    if (permisoBaseDatos.UsarTarjeta)
                    {
                        if (!CompararTarjetas(permisoDispositivo, permisoBaseDatos))
                        {
                            modificarPermiso = true;
                            MostrarInterfaz("Se va a modificar los permisos por un cambio en la informacion de las tarjetas");
                            permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                            permisoBaseDatos.Accion = VPermiso.TipoAccion.DarAlta;
                        }
                        else
                        {
                            permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                            permisoBaseDatos.Accion = VPermiso.TipoAccion.NoHacerNada;
                        }
                    }
                }
                if (!modificarPermiso)
                {
                    if (permisoBaseDatos.UsarPassword)
                    {
                        // Passwords are compared with plain string equality.
                        if (permisoDispositivo.Password != permisoBaseDatos.Password)
                        {
                            modificarPermiso = true;
                            MostrarInterfaz("Se va a modificar los permisos por un cambio en el PIN");
                            permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                            permisoBaseDatos.Accion = VPermiso.TipoAccion.DarAlta;
                        }
                        else
                        {
                            permisoDispositivo.Accion = VPermiso.TipoAccion.NoHacerNada;
                            permisoBaseDatos.Accion = VPermiso.TipoAccion.NoHacerNada;
                        }
                    }
                }
                // Reached when every check that applied found no difference.
                if (!modificarPermiso)
                {
                    MostrarInterfaz("No hay cambios en la informacion sobre el permiso");
                }
            }
        }

        public virtual bool ComprobarBajaUsuarioDispositivo(int indiceUsuario)
        {
            if (_PendienteRespuestaDispositivo) return false;
            if (indiceUsuario >= GetNumPermisosDispositivo())
            {
                ActualizarEstadoActivo();
                return false;
            }
            // The index follows the dictionary's current value order. Removal replies delete
            // entries from this dictionary, so after a removal the same index is tried again.
            VPermiso permisoDispositivo = GetPermisoDispositivolByIndice(indiceUsuario);
            // Returns true only when the entry needs nothing, which lets the index move on;
            // sending a removal returns false.
            switch (permisoDispositivo.Accion)
            {
                case VPermiso.TipoAccion.DarBaja:
                    SolicitarBajaUsuarioDispositivo(permisoDispositivo.Identificador);
                    return false;
                case VPermiso.TipoAccion.NoHacerNada:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns false while a reply is pending, and also past the end, where the state advances.
        /// Otherwise it returns true, including after an addition request was refused or failed,
        /// because the database entry stays in place and the index can move on.
        /// </summary>
        public virtual bool ComprobarAltaUsuarioBaseDatos(int indiceUsuario)
        {
            if (_PendienteRespuestaDispositivo) return false;
            if (indiceUsuario >= GetNumPermisosBaseDatos())
            {
                ActualizarEstadoActivo();
                return false;
            }
            VPermiso permisoBaseDatos = GetPermisoBaseDatosByIndice(indiceUsuario);
            switch (permisoBaseDatos.Accion)
            {
                case VPermiso.TipoAccion.DarAlta:
                    SolicitarAltaUsuarioDispositivo(permisoBaseDatos);
                    break;
                case VPermiso.TipoAccion.NoHacerNada:
                    break;
            }
            return true;
        }

        /// <summary>
        /// From EstadoSinInicializar this starts the full sync with the user count; from
        /// EstadoDesactivado it moves to EstadoReposo, which chooses between an update and a
        /// download. From any other state it only logs a banner and keeps the state.
        /// </summary>
        public void Activar()
        {
            MostrarInterfaz("*********************************");
            MostrarInterfaz("** SE ACTIVA ESTE DISPOSITIVO ***");
            MostrarInterfaz("*********************************");
            if (_EstadoDispositivo is EstadoSinInicializar)
            {
                EstadoDispositivo = new EstadoLeyendoNumeroUsuariosDispositivo(this);
            }
            else if (_EstadoDispositivo is EstadoDesactivado)
            {
                EstadoDispositivo = new EstadoReposo(this);
            }
            else
            {
                MostrarInterfaz("************************************* ");
                MostrarInterfaz("************************************* ");
                MostrarInterfaz("*** PORQUE PASA POR AQUI? *********** ");
                MostrarInterfaz("*** PORQUE PASA POR AQUI? *********** ");
                MostrarInterfaz("*** PORQUE PASA POR AQUI? *********** ");
                MostrarInterfaz("************************************* ");
                MostrarInterfaz("************************************* ");
            }
        }

        /// <summary>
        /// False only for EstadoSinInicializar and EstadoDesactivado; every other state, including
        /// EstadoSinConectar, counts as active.
        /// </summary>
        public bool EstaActivo()
        {
            if (_EstadoDispositivo is EstadoSinInicializar)
            {
                return false;
            }
            if (_EstadoDispositivo is EstadoDesactivado)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any state other than EstadoSinConectar counts as connected.
        /// </summary>
        public bool EstaConectado()
        {
            return (!(_EstadoDispositivo is EstadoSinConectar));
        }

        /// <summary>
        /// Empties the database dictionary, then runs the access or attendance read hook chosen by
        /// DispositivoAccesos; its result either advances the state or sends the device to the
        /// error state.
        /// </summary>
        public void ActualizarEnMemoriaPermisosBaseDatos()
        {
            EliminarPermisosBaseDatos();
            if (!_DispositivoAccesos)
            {
                if (LeerPermisosPresenciaBaseDatos())
                {
                    ActualizarEstadoActivo();
                }
                else
                {
                    ActualizarEstadoError();
                }
            }
            else
            {
                if (LeerPermisosAccesosBaseDatos())
                {
                    ActualizarEstadoActivo();
                }
                else
                {
                    ActualizarEstadoError();
                }
            }
        }

        /// <summary>
        /// Clears the pending flag so that the next sync can send requests, and then parks the
        /// device in EstadoDesactivado.
        /// </summary>
        public virtual void ActualizarEstadoError()
        {
            MostrarInterfaz("?????????????????????????????????????????????????????????????");
            MostrarInterfaz("????? SE ACTUALIZA ESTADO POR ERROR EN ESTADO ANTERIOR ??????");
            MostrarInterfaz("?????????????????????????????????????????????????????????????");
            _PendienteRespuestaDispositivo = false;
            EstadoDispositivo = new EstadoDesactivado(this);
        }

        /// <summary>
        /// Tags every message with the terminal id and IP.
        /// </summary>
        public void MostrarInterfaz(string mensaje)
        {
            if (_vNotificadorInterfaz == null) return;
            _vNotificadorInterfaz.Escribir(_Identificador, _DireccionIP, mensaje);
        }

        /// <summary>
        /// Reports the current state's name; the state is set from the constructor onward.
        /// </summary>
        public void MostrarEstado()
        {
            if (_vNotificadorInterfaz == null) return;
            _vNotificadorInterfaz.EstadoDispositivo(_Identificador, _DireccionIP, _EstadoDispositivo.GetNombre());
        }

        /// <summary>
        /// Advances the sync chain one step: user count, user list, per-user read, database read,
        /// processing, removals, additions, record count, download, and finally EstadoDesactivado.
        /// EstadoReposo instead chooses between an update and a download.
        /// </summary>
        public virtual void ActualizarEstadoActivo()
        {
            // A success report while still unconnected leaves the state unchanged.
            if (_EstadoDispositivo is EstadoSinConectar)
            {

            }
            else if (_EstadoDispositivo is EstadoLeyendoNumeroUsuariosDispositivo)
            {
                // If the terminal reports any user or admin, its list is read; otherwise the sync
                // skips straight to the database read.
                if (_NumAdministradoresDispositivo != 0 || _NumUsuariosDispositivo != 0)
                {
                    EstadoDispositivo = new EstadoLeyendoListaUsuariosDispositivo(this);
                }
                else
                {
                    EstadoDispositivo = new EstadoLeyendoUsuariosBaseDatos(this);
                }
            }
            else if (_EstadoDispositivo is EstadoLeyendoListaUsuariosDispositivo)
            {
                EstadoDispositivo = new EstadoLeyendoUsuarioDispositivo(this);
            }
            else if (_EstadoDispositivo is EstadoLeyendoUsuarioDispositivo)
            {
                EstadoDispositivo = new EstadoLeyendoUsuariosBaseDatos(this);
            }
            else if (_EstadoDispositivo is EstadoLeyendoUsuariosBaseDatos)
            {
                EstadoDispositivo = new EstadoProcesandoUsuarios(this);
            }
            else if (_EstadoDispositivo is EstadoProcesandoUsuarios)
            {
                EstadoDispositivo = new EstadoDarBajaUsuariosDispositivo(this);
            }
            else if (_EstadoDispositivo is EstadoDarBajaUsuariosDispositivo)
            {
                EstadoDispositivo = new EstadoDarAltaUsuariosBaseDatos(this);
            }
            else if (_EstadoDispositivo is EstadoDarAltaUsuariosBaseDatos)
            {
                EstadoDispositivo = new EstadoLeyendoNumeroRegistros(this);
            }
            else if (_EstadoDispositivo is EstadoLeyendoNumeroRegistros)
            {
                // With no records pending, the download step is skipped.
                if (_NumRegistrosDescargar != 0)
                {
                    EstadoDispositivo = new EstadoDescargandoLog(this);
                }
                else
                {
                    EstadoDispositivo = new EstadoDesactivado(this);
                }
            }
            else if (_EstadoDispositivo is EstadoDescargandoLog)
            {
                EstadoDispositivo = new EstadoDesactivado(this);
            }
            else if (_EstadoDispositivo is EstadoReposo)
            {
                // The task whose next due time comes first is chosen, and it only starts if its
                // interval has passed; otherwise the device goes to EstadoDesactivado. For
                // example, with the last update and the last download both at T, 300 and 10 give
                // next times T+300 and T+10, so a download starts once more than 10 seconds have
                // passed.
                double segundosActualizacion = (DateTime.Now - FechaUltimaActualizacion).TotalSeconds;
                double segundosDescarga = (DateTime.Now - FechaUltimaDescarga).TotalSeconds;
                DateTime fechaSiguienteActualizacion = FechaUltimaActualizacion.AddSeconds(_SegundoActualizacion);
                DateTime fechaSiguienteDescarga = FechaUltimaDescarga.AddSeconds(_SegundosDescarga);
                MostrarInterfaz(string.Format("Siguiente actualizacion: {0}", fechaSiguienteActualizacion.ToString()));
                MostrarInterfaz(string.Format("Siguiente descarga: {0}", fechaSiguienteDescarga.ToString()));
                if (fechaSiguienteDescarga < fechaSiguienteActualizacion)
                {
                    if (segundosDescarga > _SegundosDescarga)
                    {
                        EstadoDispositivo = new EstadoLeyendoNumeroRegistros(this);
                    }
                    else
                    {
                        EstadoDispositivo = new EstadoDesactivado(this);
                    }
                }
                else
                {
                    if (segundosActualizacion > _SegundoActualizacion)
                    {
                        EstadoDispositivo = new EstadoLeyendoNumeroUsuariosDispositivo(this);
                    }
                    else
                    {
                        EstadoDispositivo = new EstadoDesactivado(this);
                    }
                }
            }
        }
    }
}
