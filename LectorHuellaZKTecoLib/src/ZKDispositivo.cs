/*
 * Drives one ZKTeco terminal through the zkemkeeper CZKEMClass object. It connects over the
 * network and keeps the terminal's work codes, users, fingerprints, cards and PINs in line with
 * lists supplied by overridable database hooks. It also downloads attendance records into those
 * hooks. Progress is modelled as EstadoDispositivo objects built with this instance, and the
 * methods here end their step by calling ActualizarEstadoActivo to move to the next state or
 * ActualizarEstadoError to disconnect. The two user dictionaries with their Accion marks,
 * _IncidenciasLector and the download timestamps carry the data from one step to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LectorHuellaZKTecoLib.EstadosDispositivo;
using LectorHuellaZKTecoLib.Extensiones;
using zkemkeeper;

namespace LectorHuellaZKTecoLib
{
    /// <summary>
    /// Each instance owns its own CZKEMClass, so the data loaded by one SDK read call (user list,
    /// templates, log data) stays available to the per-item read calls that follow on the same
    /// instance.
    /// </summary>
    public class ZKDispositivo
    {
        /// <summary>
        /// Pattern for every date string sent to ReadTimeGLogData and DeleteAttlogByTime:
        /// four-digit year, 24-hour clock, no time zone. The values come from DateTime.Now or from
        /// the record's own fields, so they are local time.
        /// </summary>
        private const string FORMATO_FECHA_ZKTECO = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Backing field for the current state. ActualizarEstadoActivo writes it directly for some
        /// transitions, and those writes skip the Desactivar/Activar calls made by the property
        /// setter below.
        /// </summary>
        private EstadoDispositivo _EstadoDispositivo;

        public EstadoDispositivo EstadoDispositivo
        {
            get
            {
                return _EstadoDispositivo;
            }

            set
            {
                // Desactivar runs before the field changes, so while the old state cleans up,
                // EstadoDispositivo still returns it.
                if (_EstadoDispositivo != null)
                {
                    _EstadoDispositivo.Desactivar();
                }

                _EstadoDispositivo = value;

                if (value != null)
                {
                    // Activar runs after the field is set, so the new state is already current
                    // inside its own Activar. Assigning null only deactivates the old state.
                    // Assigning the same instance again runs Desactivar and then Activar on that
                    // one object.
                    _EstadoDispositivo.Activar();
                }
            }
        }

        private readonly ZKServidor _Servidor;
        /// <summary>
        /// Null when there is no server or the server has no notifier. In that case MostrarInterfaz
        /// and MostrarEstado drop every message without error.
        /// </summary>
        private ZKNotificadorInterfazBasico _NotificadorInterfaz => _Servidor?.NotificadorInterfaz;

        /// <summary>
        /// Used here only to label notifier messages; no SDK call reads it.
        /// </summary>
        public int IdentificadorDispositivo { get; set; }

        public string DireccionIP { get; }

        /// <summary>
        /// MAC, serial number and firmware version stay null until ObtenerInformacionDispositivo
        /// runs during the first successful connection.
        /// </summary>
        public string DireccionMAC { get; private set; }

        public string NumeroSerie { get; private set; }

        public string VersionFirmware { get; private set; }

        /// <summary>
        /// Indica si este aparato está asociado a alguna empresa.
        /// </summary>
        internal bool Registrado { get; set; }

        /// <summary>
        /// TCP port handed to Connect_Net; no other port is ever used.
        /// </summary>
        private const int PUERTO_POR_DEFECTO = 4370;

        /// <summary>
        /// Every SDK call in this class goes through this single object, created with the instance
        /// and never replaced.
        /// </summary>
        private CZKEMClass axCZKEM1 { get; } = new CZKEMClass();

        /// <summary>
        /// Fixed at 1 and passed as the machine number to every SDK call that takes one.
        /// </summary>
        private int MachineNumber { get; set; } = 1;

        /// <summary>
        /// Both intervals are read only in the EstadoReposo branch of ActualizarEstadoActivo. With
        /// the defaults, an access download falls due 10 seconds after the last download attempt,
        /// and a full user refresh 300 seconds after FechaUltimaActualizacion.
        /// </summary>
        public int SegundoActualizacion { get; set; } = 300;
        public int SegundosDescarga { get; set; } = 10;

        /// <summary>
        /// Users read from the terminal, keyed by EnrollNumber. SolicitarListaUsuariosDispositivo
        /// clears it and SolicitarUsuarioDispositivo refills it one user per call. ProcesarUsuario
        /// and ComprobarBajaUsuarioDispositivo then read and mark the entries.
        /// </summary>
        private readonly Dictionary<string, ZKUsuario> _UsuariosDispositivo;
        /// <summary>
        /// Users the database says belong on this terminal, keyed by EnrollNumber.
        /// ActualizarEnMemoriaUsuariosBaseDatos clears it before the LeerUsuariosBaseDatos override
        /// is expected to fill it, and the index-based methods walk it in enumeration order.
        /// </summary>
        public Dictionary<string, ZKUsuario> UsuariosBBDD { get; }

        /// <summary>
        /// Keeps ConectarSinCambiarEstado from calling Connect_Net twice. Only Desconectar clears
        /// it.
        /// </summary>
        private bool _Conectado;

        /// <summary>
        /// Work codes taken to be on the terminal. The constructor does not create this list, so it
        /// must be assigned before ProcesarIncidencias or either Solicitar...Programadas method
        /// runs. After ProcesarIncidencias it holds the database list instead.
        /// </summary>
        internal List<ZKIncidencia> _IncidenciasLector;

        /// <summary>
        /// While it holds default(DateTime), the Reposo branch computes an enormous elapsed time
        /// and always picks the user refresh path.
        /// </summary>
        internal DateTime FechaUltimaActualizacion { get; set; }
        /// <summary>
        /// Time of the last download attempt, used only for scheduling in the Reposo branch. It
        /// stays null until SolicitarListaAccesos first succeeds.
        /// </summary>
        private DateTime? FechaUltimaDescargaAccesos { get; set; }
        private DateTime? FechaUltimaDescargaAccesosExito { get; set; }
        /// <summary>
        /// Timestamp of the last record handed to a save hook. Null makes SolicitarListaAccesos
        /// read the whole log; any value makes it read only from that time up to now.
        /// </summary>
        private DateTime? FechaUltimoAccesoGuardado { get; set; }

        /// <summary>
        /// Chooses which save hook SolicitarAcceso calls for each record.
        /// </summary>
        public ZKDispositivo.TipoControlDispositivo TipoControl { get; set; }

        /// <summary>
        /// Set by SolicitarListaAccesos and read when leaving EstadoLeyendoListaAccesos: true goes
        /// on to EstadoLeyendoAcceso, false disconnects.
        /// </summary>
        private bool PendienteDescargaAccesos { get; set; }


        public int NumShortKeysLibres = 8;

        /// <summary>
        /// Does not touch the terminal. The state starts null, so EstaConectado returns false and
        /// EstaActivo returns true until a state is assigned.
        /// </summary>
        public ZKDispositivo(ZKServidor servidor, string direccionIP)
        {
            this._Servidor = servidor;
            DireccionIP = direccionIP;

            _UsuariosDispositivo = new Dictionary<string, ZKUsuario>();
            UsuariosBBDD = new Dictionary<string, ZKUsuario>();
        }

        /// <summary>
        /// Connects and reads device data without assigning a state. Conectar and Reconectar build
        /// on it. It returns true at once if already connected, so repeated calls are cheap.
        /// </summary>
        internal bool ConectarSinCambiarEstado()
        {
            if (_Conectado)
            {
                return true;
            }

            // The communication password is set to 0 before connecting, because Connect_Net uses
            // whatever password was set beforehand.
            axCZKEM1.SetCommPassword(0);
            
            // A failed connect reports nothing and leaves _Conectado false, so the next call tries
            // again from scratch.
            if (!axCZKEM1.Connect_Net(DireccionIP, PUERTO_POR_DEFECTO))
            {
                return false;
            }

            // These messages go out before ObtenerInformacionDispositivo, so on a first connection
            // the notifier still receives a null MAC address.
            if (Registrado)
            {
                MostrarInterfaz(string.Format("Se Conecta el terminal {0} con IP {1}", IdentificadorDispositivo, DireccionIP));
            }
            else
            {
                MostrarInterfaz(string.Format("Se conecta el terminal {0} con IP {1}. NO ESTA REGISTRADO. ", IdentificadorDispositivo, DireccionIP));
            }

            MostrarInterfaz("Configurando la hora del dispositivo");
            // Sets the terminal clock from the PC. A failure is only reported and does not abort
            // the connection.
            if (!axCZKEM1.SetDeviceTime(MachineNumber))
            {
                MostrarUltimoError("Error al configurar la hora del dispositivo");
            }

            // Device data is read before _Conectado is set, so the flag only turns true after the
            // whole sequence has run.
            ObtenerInformacionDispositivo();

            _Conectado = true;

            return true;
        }

        /// <summary>
        /// The state becomes EstadoSinInicializar only for a registered terminal, and that happens
        /// even when the connection failed. An unregistered terminal keeps whatever state it had.
        /// The caller gets the connection result.
        /// </summary>
        internal bool Conectar()
        {
            bool resultado = ConectarSinCambiarEstado();

            if (Registrado)
            {
                EstadoDispositivo = new EstadoSinInicializar(this);
            }

            return resultado;
        }

        /// <summary>
        /// The guard looks at the state object, not _Conectado. While the state is null or
        /// EstadoSinConectar, nothing is sent to the terminal.
        /// </summary>
        internal void Desconectar()
        {
            if (EstaConectado())
            {
                MostrarInterfaz("Desconectando dispositivo");
                axCZKEM1.Disconnect();
                _Conectado = false;

                // Going through the property runs Desactivar on the state being left.
                EstadoDispositivo = new EstadoSinConectar(this);
            }
        }

        /// <summary>
        /// Makes two transitions in a row: EstadoSinConectar from Desconectar (if the guard let it
        /// through), then EstadoDesactivado. From EstadoDesactivado, Activar later moves to
        /// EstadoReposo instead of repeating the full initialisation.
        /// </summary>
        private void DesconectarYDesactivar()
        {
            Desconectar();
            EstadoDispositivo = new EstadoDesactivado(this);
        }

        /// <summary>
        /// Leaves the state at EstadoSinConectar and then, for a registered terminal, at
        /// EstadoSinInicializar whatever Conectar returns. Any step in progress is therefore
        /// abandoned.
        /// </summary>
        internal bool Reconectar()
        {
            Desconectar();
            return Conectar();
        }

        /// <summary>
        /// The SDK return values are ignored, so a failed read leaves the matching property null,
        /// and that null is printed.
        /// </summary>
        private void ObtenerInformacionDispositivo()
        {
            string macAddress = null;
            axCZKEM1.GetDeviceMAC(MachineNumber, ref macAddress);
            DireccionMAC = macAddress;

            string serialNumber;
            axCZKEM1.GetSerialNumber(MachineNumber, out serialNumber);
            NumeroSerie = serialNumber;

            string firmwareVersion = null;
            axCZKEM1.GetFirmwareVersion(MachineNumber, ref firmwareVersion);
            VersionFirmware = firmwareVersion;

            MostrarInterfaz("Leída información del dispositivo");
            MostrarInterfaz(string.Format("Dirección MAC: {0}", DireccionMAC));
            MostrarInterfaz(string.Format("Número de serie: {0}", NumeroSerie));
            MostrarInterfaz(string.Format("Versión del firmware: {0}", VersionFirmware));
        }

        /// <summary>
        /// Every message carries the terminal id, MAC and IP, so several terminals can share one
        /// notifier.
        /// </summary>
        public void MostrarInterfaz(string mensaje)
        {
            if (_NotificadorInterfaz == null)
            {
                return;
            }

            _NotificadorInterfaz.Escribir(IdentificadorDispositivo, DireccionMAC, DireccionIP, mensaje);
        }

        /// <summary>
        /// Starts at 0, so 0 comes back when the SDK leaves the reference untouched.
        /// SolicitarListaAccesos treats 0 as no error.
        /// </summary>
        private int CodigoUltimoError()
        {
            int codigo = 0;
            axCZKEM1.GetLastError(ref codigo);
            return codigo;
        }

        /// <summary>
        /// The optional text is printed first and the SDK error code second, as two separate
        /// notifier messages.
        /// </summary>
        private void MostrarUltimoError(string mensaje = null)
        {
            if (mensaje != null)
            {
                MostrarInterfaz(mensaje);
            }

            int codigo = CodigoUltimoError();
            MostrarInterfaz(string.Format("Código de error: {0}", codigo));
        }

        /// <summary>
        /// Needs a non-null EstadoDispositivo whenever a notifier is present, because GetNombre is
        /// called on it.
        /// </summary>
        internal void MostrarEstado()
        {
            if (_NotificadorInterfaz == null)
            {
                return;
            }

            _NotificadorInterfaz.EstadoDispositivo(IdentificadorDispositivo, DireccionMAC, DireccionIP, EstadoDispositivo.GetNombre());
        }

        /// <summary>
        /// Only EstadoSinInicializar and EstadoDesactivado count as inactive. A null state or
        /// EstadoSinConectar counts as active.
        /// </summary>
        internal bool EstaActivo()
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
        /// Judged by the state object only. Null and EstadoSinConectar count as not connected;
        /// every other state counts as connected, EstadoDesactivado included.
        /// </summary>
        internal bool EstaConectado()
        {
            return !(_EstadoDispositivo is EstadoSinConectar) && _EstadoDispositivo != null;
        }

        /// <summary>
        /// Passes the periodic tick to the current state. With no state the tick is dropped.
        /// </summary>
        internal void OnMetodoPeriodico()
        {
            if (_EstadoDispositivo != null)
            {
                _EstadoDispositivo.OnMetodoPeriodico();
            }
        }

        #region Gestión de incidencias. Los métodos marcados con una X en su interior son específicos del terminal
        /// <summary>
        /// Lee la lista de incidencias de la BBDD. No hace falta conectarse al dispositivo para esto
        /// </summary>
        /// <returns>La lista de incidencias, incluyendo el "cero"</returns>
        public virtual List<ZKIncidencia> LeerIncidenciasBaseDatos()
        {
            // The base version returns an empty list. With it, ProcesarIncidencias removes every
            // work code it believes is on the terminal and prints the no-incidences warning.
            // Overrides supply the real list.
            return new List<ZKIncidencia>();
        }

        /// <summary>
        /// Borra todas las incidencias del dispositivo
        /// <X /X>
        /// </summary>
        public virtual bool BorrarTodosWorkCodes()
        {
            // ProcesarIncidencias does not call this; it removes codes one by one instead.
            return axCZKEM1.SSR_ClearWorkCode();
        }

        public bool DarAltaWorkCode(ZKIncidencia incidencia)
        {
            // The SDK result is returned, but ProcesarIncidencias ignores it and counts the call
            // as done either way.
            return axCZKEM1.SSR_SetWorkCode(incidencia.Identificador, incidencia.Texto);
        }

        public bool ModificarWorkCode(ZKIncidencia incidencia)
        {
            // Adding with an identifier that already exists overwrites that entry, so a
            // modification is the same call.
            return DarAltaWorkCode(incidencia);
        }

        public bool DeshabilitarShortKey(int indice)
        {
            // Passes indice + 1 as both the key number and the fourth argument, so indice 0
            // disables key 1. The description text and the other values are fixed.
            return axCZKEM1.SSR_SetShortkey(indice + 1, 0, indice + 1, "No programado", 0, "");
        }

        public bool BorrarWorkCode(ZKIncidencia incidencia)
        {
            // Deletes by Identificador only; the text is not checked.
            return axCZKEM1.SSR_DeleteWorkCode(incidencia.Identificador);
        }

        /// <summary>
        /// Inicia el proceso de las incidencias en el lector. Dicho proceso no se completa hasta que
        /// todas las incidencias han sido procesadas
        /// 
        /// La lista de incidencias tiene que adaptarse al formato del lector
        /// <X/X>
        /// </summary>
        public virtual bool ProcesarIncidencias()
        {
            // Compares the database list with _IncidenciasLector by Identificador. Example:
            // terminal {1:"A", 2:"B"} and database {2:"C", 3:"D"} adds 3, rewrites 2 because its
            // text changed, and deletes 1.
            var incidenciasDispositivo = LeerIncidenciasBaseDatos();
            // Procesado is reset on both lists first, because the delete loop below relies on it
            // to find terminal codes that matched nothing.
            foreach (var incidencia in _IncidenciasLector)
            {
                incidencia.Procesado = false;
            }

            foreach (var incidencia in incidenciasDispositivo)
            {
                incidencia.Procesado = false;
            }

            // The database count is what the summary reports as programmed, not the number of
            // changes made.
            int aProcesar = incidenciasDispositivo.Count();

            int aDarAlta = 0;
            int aBorrar = 0;
            int aModificar = 0;

            #region Procesamiento de las incidencias
            foreach (var newIncidencia in incidenciasDispositivo)
            {

                // If identifiers repeat in the terminal list, only the first match is marked, and
                // later duplicates are deleted.
                var incidencia = _IncidenciasLector.FirstOrDefault(x => x.Identificador == newIncidencia.Identificador);

                if (incidencia == null)
                {
                    DarAltaWorkCode(newIncidencia);
                    aDarAlta++;
                }
                else
                {
                    // Marked even when the text is unchanged, so an identical code survives the
                    // delete loop.
                    incidencia.Procesado = true;
                    if (incidencia.Texto != newIncidencia.Texto)
                    {
                        ModificarWorkCode(newIncidencia);
                        aModificar++;
                    }
                }
            }

            // Anything still unmarked has no database counterpart. For the example above, only
            // identifier 1 reaches this loop.
            foreach (var incidencia in _IncidenciasLector.Where(x => !x.Procesado))
            {
                aBorrar++;
                BorrarWorkCode(incidencia);
            }
            #endregion

            #region Avisos por pantalla
            // Reached when the database list is empty. All terminal codes have then just been
            // deleted.
            if (aProcesar == 0)
            {
                MostrarInterfaz("????????????????????????????????????????????????????");
                MostrarInterfaz("Atención no hay incidencias programadas en el lector");
                MostrarInterfaz("????????????????????????????????????????????????????");
            }
            else
            {
                MostrarInterfaz(string.Format("{0} {1}", aProcesar, aProcesar == 1 ? "incidencia programada" : "Incidencias programadas"));
            }

            if (aDarAlta != 0)
            {
                MostrarInterfaz(string.Format("{0} {1}", aDarAlta, aDarAlta == 1 ? "incidencia dada de alta" : "Incidencias dadas de alta"));
            }
            if (aModificar != 0)
            {
                MostrarInterfaz(string.Format("{0} {1}", aModificar, aModificar == 1 ? "incidencia modificada" : "Incidencias modificadas"));
            }
            if (aBorrar != 0)
            {
                MostrarInterfaz(string.Format("{0} {1}", aBorrar, aBorrar == 1 ? "incidencia eliminada" : "Incidencias eliminadas"));
            }
            #endregion

            // The next run compares against this list, not against a fresh read from the terminal.
            _IncidenciasLector = incidenciasDispositivo;

            // Always returns true; individual SDK failures do not change the result.
            return true;
        }


        /// <summary>
        /// Lee una short key del dispositivo
        /// <X></X>
        /// </summary>
        /// <param name="indice">Se pasa tal cual al dispositivo; si hay que sumar 1, lo hace el que llama</param>
        public bool SolicitarShortKeysProgramadas(int indice)
        {
            // The using block disposes the value from BloquearDispositivo on every exit, including
            // the early return on failure.
            using (axCZKEM1.BloquearDispositivo(MachineNumber))
            {
                var keyType = 0;
                var functionKey = 0;
                var status = 0;
                var desc = "";
                var sortNo = "";

                // En la interface de .NET SSR_GetShortkey no hay que sumar nada, en la de upd.dll sí (hacerlo desde el que llama)
                if (!axCZKEM1.SSR_GetShortkey(indice, ref keyType, ref functionKey, ref desc, ref status, ref sortNo))
                {
                    // A failed read adds nothing and reports no error.
                    return false;
                }

                // The key type, function key, status and sort number are read but discarded. Only
                // the index and description are kept, with Procesado already true.
                var incidencia = new ZKIncidencia();
                incidencia.Identificador = indice;
                incidencia.Texto = desc;
                incidencia.Procesado = true;

                // Appends without checking for duplicates, so calling twice with the same index
                // stores two entries.
                _IncidenciasLector.Add(incidencia);
            }

            return true;
        }


        /// <summary>
        /// Lee una incidencia del dispositivo
        /// <X></X>
        /// </summary>
        public bool SolicitarIncidenciasProgramadas(int indice)
        {
            // Same pattern as the short-key read: the index is stored as given, and a failure
            // returns false inside the block.
            using (axCZKEM1.BloquearDispositivo(MachineNumber))
            {
                string desc = "";

                // En la interface de .NET SSR_GetWorkCode empieza por 0, en la de upd.dll por 1 (hacerlo desde el que llama)
                if (!axCZKEM1.SSR_GetWorkCode(indice, out desc))
                {
                    return false;
                }

                var incidencia = new ZKIncidencia();
                incidencia.Identificador = indice;
                incidencia.Texto = desc;
                incidencia.Procesado = true;

                _IncidenciasLector.Add(incidencia);
            }

            return true;
        }
        #endregion

        #region Proceso de la lista de usuarios
        internal bool SolicitarListaUsuariosDispositivo()
        {
            // Cleared before reading, so any failure below leaves the dictionary empty instead of
            // stale.
            _UsuariosDispositivo.Clear();

            MostrarInterfaz("Leyendo usuarios");
            using (axCZKEM1.BloquearDispositivo(MachineNumber))
            {
                bool leerResultado;
                try
                {
                    leerResultado = axCZKEM1.ReadAllUserID(MachineNumber);
                }
                catch (AccessViolationException)
                {
                    MostrarUltimoError(null);
                    MostrarInterfaz("*************************************");
                    MostrarInterfaz("** Error al leer los usuarios: Intento de leer o escribir en la memoria protegida (AccessViolationException)");
                    MostrarInterfaz("** Se va a reconectar el dispositivo");
                    MostrarInterfaz("*************************************");

                    Reconectar();

                    return false;
                }

                // A false result with error code -4991 is treated as success. Any other failure is
                // reported and stops the step.
                if (!leerResultado && CodigoUltimoError() != -4991)
                {
                    MostrarUltimoError("Error al leer los usuarios");
                    return false;
                }

                // Loads templates for the GetUserTmpExStr calls in SolicitarUsuarioDispositivo.
                // Its result is not checked.
                axCZKEM1.ReadAllTemplate(MachineNumber);
            }

            return true;
        }

        /// <summary>
        /// Turns a verification style into three flags: fingerprint, card and PIN. For example,
        /// PROXIMITY_CARD gives card only, and PROXIMITY_CARD_AND_PASSWORD gives card and PIN.
        /// Several styles share the same triple.
        /// </summary>
        private void ActualizarMecanismosIdentificacion(int estiloVerificacion, out bool fichaHuella, out bool fichaTarjeta, out bool fichaPIN)
        {
            if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.DEPARTMENT_MODE_PERSON)
            {
                fichaHuella = true;
                fichaTarjeta = true;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.FINGERPRINT_PERSON)
            {
                fichaHuella = true;
                fichaTarjeta = false;
                fichaPIN = false;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.PASSWORD_PERSON)
            {
                fichaHuella = false;
                fichaTarjeta = false;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.PASSWORD_OR_FINGERPRINT)
            {
                fichaHuella = false;
                fichaTarjeta = false;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.PROXIMITY_CARD)
            {
                fichaHuella = false;
                fichaTarjeta = true;
                fichaPIN = false;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.FINGERPRINT_OR_PROXIMITY_CARD)
            {
                fichaHuella = true;
                fichaTarjeta = false;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.FINGERPRINT_AND_PROXIMITY_CARD)
            {
                fichaHuella = true;
                fichaTarjeta = false;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.PROXIMITY_CARD_AND_PASSWORD)
            {
                fichaHuella = false;
                fichaTarjeta = true;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.OFFICE_MODE)
            {
                fichaHuella = true;
                fichaTarjeta = false;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.OFFICE_MODE_BIS)
            {
                fichaHuella = true;
                fichaTarjeta = false;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.CHOICE_CLOCK_MODE)
            {
                fichaHuella = true;
                fichaTarjeta = true;
                fichaPIN = false;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.MIXED_COMBINATION_PERSON)
            {
                fichaHuella = false;
                fichaTarjeta = true;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.FULL_COMBINATION_PERSON)
            {
                fichaHuella = true;
                fichaTarjeta = true;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.KIND_OF_SENSE)
            {
                fichaHuella = true;
                fichaTarjeta = false;
                fichaPIN = true;
                return;
            }

            else if (((ZKUsuario.EstiloVerificacion)estiloVerificacion) == ZKUsuario.EstiloVerificacion.MODE_UNDEFINED_TWO)
            {
                fichaHuella = true;
                fichaTarjeta = true;
                fichaPIN = true;
                return;
            }

            // Any value that matches no listed style sets all three flags false.
            fichaHuella = false;
            fichaTarjeta = false;
            fichaPIN = false;
        }

        /// <summary>
        /// Reads one user per call from the list loaded by SolicitarListaUsuariosDispositivo. It
        /// returns false once no users remain, which is how a caller knows to stop.
        /// </summary>
        internal bool SolicitarUsuarioDispositivo()
        {
            if (axCZKEM1.SSR_GetAllUserInfo(MachineNumber, out var enrollNumber, out var name, out var password, out var management_, out var enabled))
            {
                MostrarInterfaz(string.Format("Se han leído los datos del usuario con id {0} y nombre {1}", enrollNumber, name));

                // The card number is read right after the user record, so it belongs to that same
                // user.
                axCZKEM1.GetStrCardNumber(out string cardNumber);

                // Estilo de verificación
                axCZKEM1.GetUserInfoEx(MachineNumber, Convert.ToInt32(enrollNumber), out int estiloVerificacion, out byte _);

                // Finger slots 0 to 9 are tried one by one. A slot without a template is skipped,
                // so the list may have gaps, for example fingers 1 and 6 only.
                List<ZKUsuario.Huella> huellas = new List<ZKUsuario.Huella>();
                for (int i = 0; i < 10; i++)
                {
                    if (axCZKEM1.GetUserTmpExStr(MachineNumber, enrollNumber, i, out var resFlag, out var templateData, out var tmpLength))
                    {
                        huellas.Add(new ZKUsuario.Huella { IdDedo = i, Longitud = tmpLength, Plantilla = templateData });
                    }
                }
                MostrarInterfaz(string.Format("Se han leído {0} huellas del usuario con id {1}", huellas.Count, enrollNumber));

                // Keyed by enrollNumber, so a user returned twice keeps only the last copy.
                // Convert.ToInt32 above throws FormatException for a non-numeric enroll number.
                _UsuariosDispositivo[enrollNumber] = new ZKUsuario
                {
                    EnrollNumber = enrollNumber,
                    Name = name,
                    Password = password,
                    UsarPassword = !string.IsNullOrEmpty(password),
                    Privilege = (ZKUsuario.Privilegio)management_,
                    VerifyStyle = (ZKUsuario.EstiloVerificacion)estiloVerificacion,
                    Enabled = enabled,
                    Huellas = huellas,
                    UsarHuella = huellas.Count > 0, // Lo recalculo luego para cambiar la forma de verificación si hace falta
                    CodigoTarjeta = cardNumber,
                    UsarTarjeta = cardNumber != "0",
                };

                bool fichaHuella;
                bool fichaTarjeta;
                bool fichaPIN;

                // The flags set in the initializer are overwritten here with the flags derived
                // from VerifyStyle. ProcesarUsuario compares against these derived values.
                ActualizarMecanismosIdentificacion((int)_UsuariosDispositivo[enrollNumber].VerifyStyle, out fichaHuella, out fichaTarjeta, out fichaPIN);

                _UsuariosDispositivo[enrollNumber].UsarHuella = fichaHuella;
                _UsuariosDispositivo[enrollNumber].UsarTarjeta = fichaTarjeta;
                _UsuariosDispositivo[enrollNumber].UsarPassword = fichaPIN;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Solicita a la base de datos los usuarios relacionados con este aparato.
        /// No hace falta conectarse con el dispositivo para operar con la base de datos.
        /// </summary>
        internal void ActualizarEnMemoriaUsuariosBaseDatos()
        {
            // Cleared first, so an override that fails part-way leaves only the users it managed
            // to add.
            UsuariosBBDD.Clear();

            if (LeerUsuariosBaseDatos())
            {
                ActualizarEstadoActivo();
            }
            else
            {
                ActualizarEstadoError();
            }
        }
        #endregion

        #region Proceso de la lista de acceso
        /// <summary>
        /// Loads the terminal's log for the read loop in SolicitarAcceso. It also sets
        /// PendienteDescargaAccesos and the download timestamps used by the scheduling in
        /// ActualizarEstadoActivo.
        /// </summary>
        internal bool SolicitarListaAccesos()
        {
            using (axCZKEM1.BloquearDispositivo(MachineNumber))
            {
                // No access has been saved yet, so the whole log is read.
                if (FechaUltimoAccesoGuardado == null)
                {
                    if (!axCZKEM1.ReadGeneralLogData(MachineNumber))
                    {
                        // A false result with error code 0 is taken to mean an empty log and falls
                        // through to the success path.
                        if (CodigoUltimoError() != 0)
                        {
                            PendienteDescargaAccesos = false;
                            MostrarUltimoError("Error al leer la lista completa de accesos");
                            ActualizarEstadoError();
                            return false;
                        }
                    }

                    // Set true even when the read returned false with code 0. SolicitarAcceso then
                    // simply finds no record.
                    PendienteDescargaAccesos = true;
                    FechaUltimaDescargaAccesos = FechaUltimaDescargaAccesosExito = DateTime.Now;
                    ActualizarEstadoActivo();
                    return true;
                }
                else
                {
                    // Asks for records from the last saved access up to now, both sent in
                    // FORMATO_FECHA_ZKTECO.
                    DateTime minCheckTimeStr = DateTime.Now;
                    if (!axCZKEM1.ReadTimeGLogData(MachineNumber, FechaUltimoAccesoGuardado.Value.ToString(FORMATO_FECHA_ZKTECO), minCheckTimeStr.ToString(FORMATO_FECHA_ZKTECO)))
                    {
                        // Cleared before checking the error, so both outcomes of a failed read
                        // leave nothing pending.
                        PendienteDescargaAccesos = false;
                        if (CodigoUltimoError() != 0)
                        {
                            MostrarUltimoError("Error al leer la lista de accesos desde la última descarga");
                            ActualizarEstadoError();
                            return false;
                        }
                        else
                        {
                            // With code 0 there was nothing new. Only the attempt time moves
                            // forward, which restarts the SegundosDescarga wait.
                            FechaUltimaDescargaAccesos = minCheckTimeStr;
                            ActualizarEstadoActivo();
                            return true;
                        }
                    }
                    else
                    {
                        // In this branch FechaUltimaDescargaAccesos keeps its old value. Only
                        // FechaUltimaDescargaAccesosExito gets the new time.
                        PendienteDescargaAccesos = true;
                        FechaUltimaDescargaAccesosExito = minCheckTimeStr;
                        ActualizarEstadoActivo();
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the next record from the log loaded by SolicitarListaAccesos. It returns true when
        /// a record was read and false when none remain.
        /// </summary>
        internal bool SolicitarAcceso()
        {
            // workcode goes in by ref, so it needs a value first. -1 remains if the SDK does not
            // write it.
            int workcode = -1;

            if (axCZKEM1.SSR_GetGeneralLogData(MachineNumber,
                                               out string enrollNumber,
                                               out int verifyMode,
                                               out int inOutMode,
                                               out int year,
                                               out int month,
                                               out int day,
                                               out int hour,
                                               out int minute,
                                               out int second,
                                               ref workcode))
            {
                // The DateTime constructor throws ArgumentOutOfRangeException if the record holds
                // an impossible date or time.
                var acceso = new ZKAcceso
                {
                    EnrollNumber = enrollNumber,
                    Fecha = new DateTime(year, month, day, hour, minute, second),
                    Tipo = (ZKAcceso.TipoAcceso)inOutMode,
                    ModoVerificacion = (ZKAcceso.ModoVerificacionAcceso)verifyMode,
                    WorkCode = workcode
                };

                MostrarInterfaz(string.Format("Leído un acceso del usuario {0} con fecha {1} de tipo {2}, modo de verificación {3} y workCode {4}", acceso.EnrollNumber, acceso.Fecha, acceso.Tipo, acceso.ModoVerificacion, acceso.WorkCode));

                // The aliases in TipoControlDispositivo share values with the two cases, so they
                // land in the same branches.
                switch (TipoControl)
                {
                    case TipoControlDispositivo.Presencia:
                        MostrarInterfaz("Registrando como presencia");
                        if (!GuardarFichajeEnBaseDatos(acceso))
                        {
                            ActualizarEstadoError();
                        }
                        break;

                    case TipoControlDispositivo.Accesos:
                        MostrarInterfaz("Registrando como acceso");
                        if (!GuardarAccesoEnBaseDatos(acceso))
                        {
                            ActualizarEstadoError();
                        }
                        break;

                    default:
                        // Only reachable for a numeric value outside the two defined ones.
                        throw new ArgumentException(string.Format("Valor desconocido del tipo de control: {0}", TipoControl));
                }

                // Updated whatever the save hook returned, so the next incremental read starts at
                // this record's time.
                FechaUltimoAccesoGuardado = acceso.Fecha;

                // Deletes the terminal's log up to this record's time. A failed delete is only
                // reported and still returns true.
                if (!axCZKEM1.DeleteAttlogByTime(MachineNumber, acceso.Fecha.ToString(FORMATO_FECHA_ZKTECO)))
                {
                    MostrarUltimoError(string.Format("No se han podido borrar los accesos hasta la fecha {0}", acceso.Fecha));
                }

                return true;
            }
            return false;
        }
        #endregion

        #region Proceso de la lista de acciones
        /// <summary>
        /// Called with increasing indexes. Once the index passes the end, the state advances and
        /// the method returns false.
        /// </summary>
        internal bool ComprobarBajaUsuarioDispositivo(int indiceUsuario)
        {
            if (indiceUsuario >= _UsuariosDispositivo.Count)
            {
                ActualizarEstadoActivo();
                return false;
            }

            // Values enumerates in a stable order while the dictionary is unchanged. ElementAt
            // still walks from the start on every call.
            var usuario = _UsuariosDispositivo.Values.ElementAt(indiceUsuario);

            switch (usuario.Accion)
            {
                case ZKUsuario.TipoAccion.DarBaja:
                    // Only users still marked DarBaja are removed. A failed removal switches to
                    // the error state inside SolicitarBajaUsuarioDispositivo.
                    SolicitarBajaUsuarioDispositivo(usuario.EnrollNumber);
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Mirrors ComprobarBajaUsuarioDispositivo over UsuariosBBDD. It only acts on users
        /// ProcesarUsuario left marked DarAlta.
        /// </summary>
        public virtual bool ComprobarAltaUsuarioBaseDatos(int indiceUsuario)
        {
            if (indiceUsuario >= UsuariosBBDD.Count)
            {
                ActualizarEstadoActivo();
                return false;
            }

            var usuario = UsuariosBBDD.Values.ElementAt(indiceUsuario);

            switch (usuario.Accion)
            {
                case ZKUsuario.TipoAccion.DarAlta:
                    SolicitarAltaUsuarioDispositivo(usuario);
                    break;
                default:
                    break;
            }

            return true;
        }


        private bool SolicitarBajaUsuarioDispositivo(string enrollNumber)
        {
            MostrarInterfaz(string.Format("SOLICITAR BAJA DEL USUARIO {0}", enrollNumber));

            // RefreshData runs only after a successful delete. On failure the SDK error code is
            // reported and the error state disconnects the terminal.
            if (axCZKEM1.SSR_DeleteEnrollData(MachineNumber, enrollNumber, 12))
            {
                axCZKEM1.RefreshData(MachineNumber);
                return true;
            }
            MostrarUltimoError("Error al dar de baja al usuario");

            ActualizarEstadoError();

            return false;
        }

        private bool SolicitarAltaUsuarioDispositivo(ZKUsuario usuario)
        {
            MostrarInterfaz(string.Format("SOLICITAR ALTA DEL USUARIO {0}", usuario.EnrollNumber));
            using (axCZKEM1.BloquearDispositivo(MachineNumber))
            {
                // The card number is set before SSR_SetUserInfo, which takes up the pending card
                // number. "0" is sent when no card is used.
                if (usuario.UsarTarjeta)
                {
                    axCZKEM1.SetStrCardNumber(usuario.CodigoTarjeta);
                }
                else
                {
                    axCZKEM1.SetStrCardNumber("0");
                }

                if (usuario.UsarHuella)
                {
                    // Starts from all ten finger slots and removes each one that gets uploaded.
                    // The rest are deleted, so uploading fingers 1 and 6 deletes slots 0, 2, 3, 4,
                    // 5, 7, 8 and 9.
                    HashSet<int> huellasBorradas = new HashSet<int>(Enumerable.Range(0, 10));

                    foreach (var huella in usuario.Huellas)
                    {
                        huellasBorradas.Remove(huella.IdDedo);
                        // A failed upload is reported, but the loop carries on and the slot is
                        // still left out of the delete set.
                        if (!axCZKEM1.SSR_SetUserTmpStr(MachineNumber, usuario.EnrollNumber, huella.IdDedo, huella.Plantilla))
                        {
                            MostrarUltimoError(string.Format("Error al configurar la huella {0} del usuario {1}", huella.IdDedo, usuario.EnrollNumber));
                        }
                    }

                    foreach (var huella in huellasBorradas)
                    {
                        axCZKEM1.SSR_DelUserTmpExt(MachineNumber, usuario.EnrollNumber, huella);
                    }
                }

                // The length and digits checks only print warnings. The password is sent to the
                // terminal unchanged either way.
                int pin2Length = axCZKEM1.GetPIN2Width(MachineNumber);

                if (usuario.UsarPassword)
                {
                    if (usuario.Password.Length > pin2Length)
                    {
                        MostrarInterfaz(string.Format("La contraseña es demasiado larga, sólo se van a usar los primeros {0} caracteres", pin2Length));
                    }
                    if (!usuario.Password.All(Char.IsDigit))
                    {
                        MostrarInterfaz("La contraseña sólo puede contener dígitos");
                    }
                }

                // Null is sent when the user does not use a password.
                string password = usuario.UsarPassword ? usuario.Password : null;

                // The verification style is written only after the user record was stored.
                if (axCZKEM1.SSR_SetUserInfo(MachineNumber, usuario.EnrollNumber, usuario.Name, password, (int)usuario.Privilege, usuario.Enabled))
                {
                    byte PIN2 = 0;

                    // Convert.ToInt32 throws FormatException for a non-numeric enroll number. PIN2
                    // is always sent as 0.
                    if (!axCZKEM1.SetUserInfoEx(MachineNumber, Convert.ToInt32(usuario.EnrollNumber), (int)usuario.VerifyStyle, ref PIN2))
                    {
                        MostrarUltimoError("Error al guardar el estilo de verificación");
                    }

                    axCZKEM1.RefreshData(MachineNumber);
                    return true;
                }

                // Unlike a failed removal, a failed addition is only reported and does not change
                // the state.
                MostrarUltimoError("Error al guardar el usuario");
                return false;
            }
        }


        /// <summary>
        /// By default every terminal user will be removed and every database user added.
        /// ProcesarUsuario then clears these marks where the two sides agree.
        /// </summary>
        private void IniciarProcesamientoUsuarios()
        {
            foreach (var usuarioExistente in _UsuariosDispositivo.Values)
            {
                usuarioExistente.Accion = ZKUsuario.TipoAccion.DarBaja;
            }

            foreach (var usuarioNuevo in UsuariosBBDD.Values)
            {
                usuarioNuevo.Accion = ZKUsuario.TipoAccion.DarAlta;
            }
        }

        /// <summary>
        /// The comparison is not symmetric. A's template length must be exactly B's plus 8, and for
        /// B length 100 and A length 108, the first 98 characters must match. Substring throws
        /// ArgumentOutOfRangeException if B's Longitud is below 2 or longer than either template
        /// string.
        /// </summary>
        private bool CompararHuellas(ZKUsuario usuarioA, ZKUsuario usuarioB)
        {
            // Distinto número de huellas, son distintos
            if (usuarioA.Huellas.Count != usuarioB.Huellas.Count)
            {
                return false;
            }

            // Las huellas son las mismas cuando:
            // - exista una en la otra lista del mismo dedo, con la longitud equivalente y misma plantilla
            foreach (var huellaA in usuarioA.Huellas)
            {
                // Every fingerprint in A needs a partner in B for the same finger, with the length
                // and prefix rule applied.
                if (!usuarioB.Huellas.Any(b => b.IdDedo == huellaA.IdDedo && b.Longitud + 8 == huellaA.Longitud && b.Plantilla.Substring(0, b.Longitud - 2) == huellaA.Plantilla.Substring(0, b.Longitud - 2)))
                {
                    return false;
                }
            }

            // O lo mismo pero al revés
            foreach (var huellaB in usuarioB.Huellas)
            {
                // The reverse pass requires a partner in A for every fingerprint in B, under the
                // same length offset.
                if (!usuarioA.Huellas.Any(a => a.IdDedo == huellaB.IdDedo && a.Longitud == huellaB.Longitud + 8 && a.Plantilla.Substring(0, huellaB.Longitud - 2) == huellaB.Plantilla.Substring(0, huellaB.Longitud - 2)))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Called with indexes 0, 1, 2 and so on. Each call compares one database user with the
        /// terminal copy of the same enroll number and leaves Accion marks for the removal and
        /// addition steps that follow.
        /// </summary>
        public virtual void ProcesarUsuario(int indiceUsuario)
        {
            // Index 0 resets all marks. Skipping it would leave marks from the previous pass in
            // place.
            if (indiceUsuario == 0)
            {
                IniciarProcesamientoUsuarios();
            }

            // Past the end, the state advances. With an empty UsuariosBBDD this happens at index
            // 0, after every terminal user was marked DarBaja.
            if (indiceUsuario >= UsuariosBBDD.Count)
            {
                ActualizarEstadoActivo();
                return;
            }

            // ToList builds a new copy on every call. The null check only matters if an entry's
            // value is null.
            var usuario = UsuariosBBDD.Values.ToList().ElementAtOrDefault(indiceUsuario);

            if (usuario == null)
            {
                ActualizarEstadoActivo();
                return;
            }
            MostrarInterfaz(string.Format("Se procesa el usuario {0}", usuario.EnrollNumber));

            ZKUsuario usuarioExistente;
            // TryGetValue leaves usuarioExistente null when the terminal has no user with this
            // enroll number.
            _UsuariosDispositivo.TryGetValue(usuario.EnrollNumber, out usuarioExistente);

            // Si no existe y no es un alta diferida, la da de alta directamente sin comprobar nada más
            if (usuarioExistente == null)
            {
                if (!usuario.EsAltaDiferida)
                {
                    usuario.Accion = ZKUsuario.TipoAccion.DarAlta;
                    MostrarInterfaz("Se va a dar de alta porque no lo está");
                }

                return;
            }

            // A card flag with an empty or "0" code is cleared, and so is a password flag with an
            // empty password. The cleaned flags are then compared with the terminal's derived
            // flags.
            bool usarHuella = usuario.UsarHuella;
            bool usarTarjeta = usuario.UsarTarjeta;
            bool usarPassword = usuario.UsarPassword;

            if (usarTarjeta)
            {
                if (string.IsNullOrEmpty(usuario.CodigoTarjeta) || usuario.CodigoTarjeta == "0")
                {
                    usarTarjeta = false;
                }
            }
            if (usarPassword && string.IsNullOrEmpty(usuario.Password))
            {
                usarPassword = false;
            }

            // Written back into the database user, so SolicitarAltaUsuarioDispositivo later sees
            // the cleaned flags.
            usuario.UsarHuella = usarHuella;
            usuario.UsarTarjeta = usarTarjeta;
            usuario.UsarPassword = usarPassword;

            // Si el modo de identificación no coincide, se vuelve a dar de alta
            if (usuarioExistente.UsarHuella != usuario.UsarHuella || usuarioExistente.UsarPassword != usuario.UsarPassword || usuarioExistente.UsarTarjeta != usuario.UsarTarjeta)
            {
                // The terminal copy is marked NoHacerNada so it is not removed. Adding the user
                // again overwrites it through SSR_SetUserInfo.
                MostrarInterfaz("Se va a modificar por un cambio en el modo de identificacion");
                usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                usuario.Accion = ZKUsuario.TipoAccion.DarAlta;

                return;
            }

            // The checks below run in a fixed order and stop at the first difference:
            // fingerprints, card, password, name, privilege, verification style, enabled. Every
            // path sets the terminal copy to NoHacerNada, so a user present on both sides is never
            // removed.
            bool seModifica = false;

            // Con todo esto se asegura de que, si alguno de los tres está en función, entra en el modo de comparación '
            // Y si alguno cambia, entonces con que uno cambie se activa el flag 'seModifica'
            if (!seModifica && usuario.UsarHuella)
            {
                // Si es un alta diferida, no se compara nada y se guarda la huella que envía el lector (si llega a enviar)
                if (usuario.EsAltaDiferida)
                {
                    // Fingerprints enrolled on the terminal are handed to the hook. Both marks
                    // become NoHacerNada, but later checks in this method can still turn the
                    // database user into DarAlta.
                    if (usuarioExistente.Huellas.Count != 0)
                    {
                        MostrarInterfaz("Es un alta diferida y se guarda la huella en la base de datos");
                        GuardarHuellasEnBaseDatos(usuarioExistente);
                    }

                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                }
                else
                {
                    // The database user is argument A, so its template lengths must be the
                    // terminal's lengths plus 8.
                    if (!CompararHuellas(usuario, usuarioExistente))
                    {
                        seModifica = true;
                        MostrarInterfaz("Se va a modificar los usuarios por un cambio en la informacion de las huellas");
                        usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                        usuario.Accion = ZKUsuario.TipoAccion.DarAlta;
                    }
                    else
                    {
                        usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                        usuario.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    }
                }
            }

            if (!seModifica && usuario.UsarTarjeta)
            {
                // Exact string comparison. For example, "1234" against "5678" gives DarAlta.
                if (usuarioExistente.CodigoTarjeta != usuario.CodigoTarjeta)
                {
                    seModifica = true;
                    MostrarInterfaz("Se va a modificar los usuarios por un cambio en la informacion de la tarjeta");
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.DarAlta;
                }
                else
                {
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                }
            }

            if (!seModifica && usuario.UsarPassword)
            {
                // Compared only when the cleaned password flag is set.
                if (usuarioExistente.Password != usuario.Password)
                {
                    seModifica = true;
                    MostrarInterfaz("Se va a modificar los usuarios por un cambio en la contraseña");
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.DarAlta;
                }
                else
                {
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                }
            }

            if (!seModifica)
            {
                // Name, privilege, verification style and enabled flag are compared whatever the
                // identification flags are.
                if (usuarioExistente.Name != usuario.Name)
                {
                    seModifica = true;
                    MostrarInterfaz("Se va a modificar los usuarios por un cambio en el nombre");
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.DarAlta;
                }
                else
                {
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                }
            }

            if (!seModifica)
            {
                if (usuarioExistente.Privilege != usuario.Privilege)
                {
                    seModifica = true;
                    MostrarInterfaz("Se va a modificar los usuarios por un cambio en el privilegio");
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.DarAlta;
                }
                else
                {
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                }
            }

            if (!seModifica)
            {
                if (usuarioExistente.VerifyStyle != usuario.VerifyStyle)
                {
                    seModifica = true;
                    MostrarInterfaz("Se va a modificar los usuarios por un cambio en el estilo de verificación");
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.DarAlta;
                }
                else
                {
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                }
            }

            if (!seModifica)
            {
                if (usuarioExistente.Enabled != usuario.Enabled)
                {
                    seModifica = true;
                    MostrarInterfaz("Se va a modificar los usuarios por un cambio en el estado de habilitación");
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.DarAlta;
                }
                else
                {
                    usuarioExistente.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                    usuario.Accion = ZKUsuario.TipoAccion.NoHacerNada;
                }
            }
            // Reached only when every check matched. Both marks are NoHacerNada at this point.
            if (!seModifica)
            {
                MostrarInterfaz("No hay cambios en la informacion sobre el permiso");
            }
        }

        /// <summary>
        /// The base version adds nobody and reports success. With that, ProcesarUsuario would mark
        /// every terminal user for removal.
        /// </summary>
        public virtual bool LeerUsuariosBaseDatos()
        {
            return true;
        }

        /// <summary>
        /// Called for deferred registrations with the terminal copy of the user, whose Huellas came
        /// from the terminal. The base version does nothing.
        /// </summary>
        public virtual void GuardarHuellasEnBaseDatos(ZKUsuario usuario)
        {

        }

        /// <summary>
        /// Save hook for TipoControl Presencia. Returning false sends the device to the error
        /// state.
        /// </summary>
        public virtual bool GuardarFichajeEnBaseDatos(ZKAcceso acceso)
        {
            return true;
        }

        /// <summary>
        /// Save hook for TipoControl Accesos, with the same false-means-error rule.
        /// </summary>
        public virtual bool GuardarAccesoEnBaseDatos(ZKAcceso acceso)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// From EstadoSinInicializar this starts the full sequence at EstadoInicializarIncidencias.
        /// From EstadoDesactivado it goes to EstadoReposo, which decides whether any work is due.
        /// </summary>
        internal void Activar()
        {
            MostrarInterfaz("*********************************");
            MostrarInterfaz("** SE ACTIVA ESTE DISPOSITIVO ***");
            MostrarInterfaz("*********************************");

            if (_EstadoDispositivo is EstadoSinInicializar)
            {
                EstadoDispositivo = new EstadoInicializarIncidencias(this);
            }
            else if (_EstadoDispositivo is EstadoDesactivado)
            {
                EstadoDispositivo = new EstadoReposo(this);
            }
            else
            {
                // Any other state is left as it is; only the banner is printed.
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
        /// Moves to the next state after a successful step. The order is: incidences, terminal user
        /// list, each terminal user, database users, reconciliation, removals, additions, terminal
        /// incidences, access list, access records, then disconnect and deactivate.
        /// </summary>
        internal void ActualizarEstadoActivo()
        {
            // No transition is made while disconnected.
            if (_EstadoDispositivo is EstadoSinConectar)
            {
                // No tiene sentido
                return;
            }
            else if (_EstadoDispositivo is EstadoInicializarIncidencias)
            {
                // These first three transitions assign the field directly, so Desactivar and
                // Activar are not called on the states involved.
                _EstadoDispositivo = new EstadoLeyendoListaUsuariosDispositivos(this);
            }
            else if (_EstadoDispositivo is EstadoLeyendoListaUsuariosDispositivos)
            {
                _EstadoDispositivo = new EstadoLeyendoUsuarioDispositivo(this);
            }
            else if (_EstadoDispositivo is EstadoLeyendoUsuarioDispositivo)
            {
                _EstadoDispositivo = new EstadoLeyendoUsuariosBaseDatos(this);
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
                EstadoDispositivo = new EstadoActualizarIncidenciasTerminal(this);
            }
            else if (_EstadoDispositivo is EstadoActualizarIncidenciasTerminal)
            {
                EstadoDispositivo = new EstadoLeyendoListaAccesos(this);
            }
            else if (_EstadoDispositivo is EstadoLeyendoListaAccesos)
            {
                // Depends on the PendienteDescargaAccesos value just set by SolicitarListaAccesos.
                if (PendienteDescargaAccesos)
                {
                    EstadoDispositivo = new EstadoLeyendoAcceso(this);
                }
                else
                {
                    MostrarInterfaz("No hay accesos para descargar");
                    // With nothing to download, the pass ends here.
                    DesconectarYDesactivar();
                }
            }
            else if (_EstadoDispositivo is EstadoLeyendoAcceso)
            {
                // Leaving EstadoLeyendoAcceso always ends the pass.
                DesconectarYDesactivar();
            }
            else if (_EstadoDispositivo is EstadoReposo)
            {
                // Example: last update 200 s ago and last download 15 s ago give a next update 100
                // s from now and a next download 5 s ago. The download comes first and 15 > 10, so
                // access reading starts. If neither task is overdue, the terminal disconnects
                // until the next activation.
                double segundosUltimaActualizacion = (DateTime.Now - FechaUltimaActualizacion).TotalSeconds;
                double segundosUltimaDescarga = (DateTime.Now - (FechaUltimaDescargaAccesos ?? DateTime.Now)).TotalSeconds; // Si es null usa la propia fecha otra vez y, por tanto, tiene que hacer siempre update
                DateTime proximaActualizacion = FechaUltimaActualizacion.AddSeconds(SegundoActualizacion);
                DateTime proximaDescarga = (FechaUltimaDescargaAccesos ?? DateTime.Now).AddSeconds(SegundosDescarga);

                MostrarInterfaz(string.Format("Siguiente actualizacion: {0}", proximaActualizacion.ToString()));
                MostrarInterfaz(string.Format("Siguiente descarga: {0}", proximaDescarga.ToString()));

                // Tiene que tener en ambos casos conexión a la base de datos
                if (proximaDescarga < proximaActualizacion)
                {
                    if (segundosUltimaDescarga > SegundosDescarga)
                    {
                        EstadoDispositivo = new EstadoLeyendoListaAccesos(this);
                    }
                    else
                    {
                        DesconectarYDesactivar();
                    }
                }
                else
                {
                    if (segundosUltimaActualizacion > SegundoActualizacion)
                    {
                        EstadoDispositivo = new EstadoLeyendoListaUsuariosDispositivos(this);
                    }
                    else
                    {
                        DesconectarYDesactivar();
                    }
                }
            }
            else
            {
                // EstadoSinInicializar, EstadoDesactivado and any unlisted state end here. A null
                // state throws NullReferenceException instead, from the GetNombre call.
                throw new NotImplementedException(string.Format("No está implementada la transición desde el estado {0}", _EstadoDispositivo.GetNombre()));
            }
        }

        /// <summary>
        /// Any failed step ends the pass the same way: disconnect, then EstadoDesactivado, waiting
        /// for Activar.
        /// </summary>
        private void ActualizarEstadoError()
        {
            MostrarInterfaz("?????????????????????????????????????????????????????????????");
            MostrarInterfaz("????? SE ACTUALIZA ESTADO POR ERROR EN ESTADO ANTERIOR ??????");
            MostrarInterfaz("?????????????????????????????????????????????????????????????");
            DesconectarYDesactivar();
        }

        /// <summary>
        /// The aliases share values with Presencia and Accesos, so only two distinct values exist,
        /// and switch cases on them also match the aliases.
        /// </summary>
        public enum TipoControlDispositivo
        {
            Presencia,
            Accesos,
            // names Servicio_IntegracionBravero uses
            Dispositivo_Presencia = Presencia,
            Dispositivo_Acceso = Accesos,
            PresenciaKumaldi = Presencia
        }
    }
}
