/*
 * Keeps an in-memory model of one access-control concentrator and drives it through a chain of
 * EstadoConcentrador states. The model has two parts: installation elements with their parameters
 * and connections, and permission objects such as calendars, profiles, cards and PINs held in
 * typed lists. Callers rebuild both with the Inicializar and Set methods, and the Comprobar and
 * Get lookups then compare device values against them. Iniciar picks the first state, Actualizar
 * forwards each periodic tick, and CambiarEstado walks a transition table driven by download and
 * update timers. Flag changes are saved to resource rows through BDDataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionMatrix;
using BD;
using System.Net.Sockets;

namespace Servicio_IntegracionMatrix
{
    /// <summary>
    /// Instances share the static Notificador and Configuracion fields. Everything else, including
    /// the current state, the timers, the model lists and the SQL connection, belongs to each
    /// instance.
    /// </summary>
    public class Concentrador
    {
        /// <summary>
        /// UDP channel used by ConfigurarCOM, ResetearNX0410, ResetearAplicacion and the hourly
        /// clock set in CambiarEstado. The constructor leaves it null, so it must be assigned
        /// through the ComunicacionUDP property before any of those run.
        /// </summary>
        private ComunicacionUDP _ComunicacionUDP;

        /// <summary>
        /// Permission objects are grouped by concrete type. Set, GetByIdentificador,
        /// GetByComponente and GetNumElementos choose the list from the type. The ACC lists are
        /// initialised, marked and swept together as one group of twelve.
        /// </summary>
        private ListaObjetosHX _Calendarios;
        private ListaObjetosHX _Horarios;
        private ListaObjetosHX _Reglas;
        private ListaObjetosHX _TiposDia;
        private ListaObjetosHX _TiposDiaInclusion;
        private ListaObjetosHX _DiasEspeciales;
        private ListaObjetosHX _Perfiles;
        private ListaObjetosHX _TarjetasAcc;
        private ListaObjetosHX _TarjetasPre;
        private ListaObjetosHX _Tarjeteros;
        /// <summary>
        /// Tarjetero/perfil links use their own list type because GetByIdentificador(idTarjetero,
        /// idPerfil) looks them up by a pair of identifiers. The single-id lookup used for the
        /// other lists also applies to them.
        /// </summary>
        private ListaTarjeterosPerfilesHX _TarjeterosPerfiles;
        private ListaObjetosHX _PinesAcc;
        /// <summary>
        /// The four ACT lists form a second group with their own Inicializar, Marcar and Eliminar
        /// methods, so ACC and ACT data can be reloaded independently of each other.
        /// </summary>
        private ListaObjetosHX _EtiquetasACT;
        private ListaObjetosHX _LectoresACT;
        private ListaObjetosHX _PerfilesACT;
        private ListaObjetosHX _PerfilesLectoresACT;
        /// <summary>
        /// Installation model. Elements are matched by NumeroSerie and IdTipo. Parameters point to
        /// an element through IdElemento and carry their value as a string. Connections join an
        /// origin element and position to a destination element and position.
        /// </summary>
        private List<Elemento> _Elementos;
        /// <summary>
        /// Parameter values are compared as text, or parsed with int.TryParse or double.TryParse at
        /// lookup time. The Comprobar methods that parse a number skip a value that fails to parse,
        /// as if it were absent.
        /// </summary>
        private List<ParametroElemento> _Parametros;
        private List<ConexionElementos> _Conexiones;

        public static CfgServicioIntegracionMatrix Configuracion;
        /// <summary>
        /// Null means the flag is not yet known. The setters below write to the database only when
        /// a known value changes. Iniciar and CambiarEstado test for == false, so null never sends
        /// the device to a configuration state.
        /// </summary>
        private bool? _ConfiguradoCOM;
        private bool? _Configurado;
        private bool _ModificadaConfiguracion;

        private string _DireccionMAC;
        private string _MascaraRed;
        private string _Gateway;
        /// <summary>
        /// One connection and one reader per instance. EstablecerConexion replaces both, and
        /// GetDataReader closes the previous reader before opening another.
        /// </summary>
        private MySqlConnection _SqlConexion;
        private MySqlDataReader _SqlDataReader;
        private int _Identificador;
        private string _DireccionIP;
        private bool _Procesado;

        //Implementación de los distintos estados con tabla de transiciones
        private static NotificadorInterfaz _Notificador;
        /// <summary>
        /// Current state object. It receives periodic ticks through Actualizar and is swapped by
        /// Iniciar, the Estado setter and the CambiarEstado overloads.
        /// </summary>
        private EstadoConcentrador _Estado;
        /// <summary>
        /// Timer settings and timestamps read by CambiarEstado while in EstadoReposo. A download is
        /// due after 10 seconds, a configuration update after 60 seconds and a clock set after 60
        /// minutes, each measured from its own last timestamp. _FechaUltimaPonerHora is not
        /// assigned until its first use, so it starts at DateTime.MinValue.
        /// </summary>
        private int _NumSegundosDescarga;
        private DateTime _FechaUltimaDescarga;
        private int _NumSegundosActualizacion;
        private DateTime _FechaUltimaActualización;
        private int _NumMinutosPonerHora;
        private DateTime _FechaUltimaPonerHora;
        /// <summary>
        /// One-shot request. CambiarEstado consumes it from EstadoReposo or
        /// EstadoDescargarInformacion: it clears the flag and moves to EstadoActualizarPermisos
        /// instead of the timer-driven choice.
        /// </summary>
        private bool _ProgramarPermisos;
        /// <summary>
        /// Firmware version packed as major times 100 plus minor. The Configurado setter renders it
        /// as text, so 105 becomes 1.05.
        /// </summary>
        private int _NumeroVersion;
        private int _VersionHardware;
        /// <summary>
        /// Selects which resource rows the Configurado setter updates. 0 means NX0410 rows (type
        /// -20) and 1 means NX0346 rows (type -49). With any other value the flag is cached but no
        /// row is written.
        /// </summary>
        public int VersionHardware
        {
            get { return _VersionHardware; }
            set { _VersionHardware = value; }
        }
        //Acciones que se pueden realizar sobre el concentrador integrador
        public bool ForzarProgramacionPermisos
        {
            get { return _ProgramarPermisos; }
            set { _ProgramarPermisos = value; }
        }
        #region Propiedades
        public int Identificador
        {
            get { return _Identificador; }
            set { _Identificador = value; }
        }


        public bool Procesado
        {
            get { return _Procesado; }
            set { _Procesado = value; }
        }
        /// <summary>
        /// Deactivates the current state before assigning and activating the new one, so _Estado
        /// must already be set by Iniciar or a CambiarEstado call before this setter is used.
        /// </summary>
        public EstadoConcentrador Estado
        {
            get { return _Estado; }
            set { _Estado.Desactivar(); _Estado = value; _Estado.Activar(); }
        }

        public string DireccionMAC
        {
            get { return _DireccionMAC; }
            set { _DireccionMAC = value; }
        }

        /// <summary>
        /// The MAC with dots and colons stripped, so 12:34.56 becomes 123456. Other separators,
        /// such as hyphens, are kept.
        /// </summary>
        public string BDireccionMAC
        {
            get { return _DireccionMAC.Replace(".", "").Replace(":", ""); }
        }
        public string DireccionIP
        {
            get { return _DireccionIP; }
            set { _DireccionIP = value; }
        }

        public string MascaraRed
        {
            get { return _MascaraRed; }
            set { _MascaraRed = value; }
        }

        public string Gateway
        {
            get { return _Gateway; }
            set { _Gateway = value; }
        }

        /// <summary>
        /// Caches the communication-configured flag. When the flag changes from a known value, it
        /// also persists the new value into the matching device resource. Resources of type -20 are
        /// read as NX0410 configurations and those of type -49 as NX0346 configurations. The first
        /// one whose DireccionMAC equals this concentrator's is updated and saved, and then the
        /// search stops.
        /// </summary>
        public bool? ConfiguradoCOM
        {
            get { return _ConfiguradoCOM; }
            set
            {
                // The first assignment, from null, only caches the value, and so does assigning
                // the same value again. A database write happens only on a real change.
                if (_ConfiguradoCOM != null && _ConfiguradoCOM != value)
                {
                    BD.BDDataContext bd = new BDDataContext();

                    foreach (BD.REC_Recurso rec in bd.REC_Recursos.Where(r => r.IDTipoRecurso == -20 || r.IDTipoRecurso == -49).ToList())
                    {
                        NX0410 nx0410;
                        // Each resource is cast according to its type id. An NX0410 row whose MAC
                        // doesn't match moves on with continue instead of falling through to the
                        // NX0346 cast below.
                        if (rec.IDTipoRecurso == -20)
                        {
                            nx0410 = (NX0410)rec.LeerConfiguracion();
                            if (nx0410 != null && nx0410.DireccionMAC == DireccionMAC)
                            {
                                nx0410.ConfiguradoCOM = value.Value;
                                rec.EscribirConfiguracion(nx0410);
                                bd.SubmitChanges();
                                break;
                            }
                            continue;
                        }
                        NX0346 nx0346 = (NX0346)rec.LeerConfiguracion();

                        if (nx0346 != null && nx0346.DireccionMAC == DireccionMAC)
                        {
                            nx0346.ConfiguradoCOM = value.Value;
                            rec.EscribirConfiguracion(nx0346);
                            bd.SubmitChanges();
                            break;
                        }
                    }
                }
                // The cached field is updated whether or not a matching resource was found.
                this._ConfiguradoCOM = value;
            }
        }

        /// <summary>
        /// Same caching rule as ConfiguradoCOM, but the resource type searched depends on
        /// VersionHardware. For NX0410 hardware, the stored firmware version string is also
        /// refreshed from NumeroVersion in the same write.
        /// </summary>
        public bool? Configurado
        {
            get { return _Configurado; }
            set
            {
                if (_Configurado != null && _Configurado != value)
                {
                    var bd = new BDDataContext();
                    if (VersionHardware == 0)
                    {
                        foreach (REC_Recurso rec in bd.REC_Recursos.Where(r => r.IDTipoRecurso == -20).ToList())
                        {
                            NX0410 nx0410 = (NX0410)rec.LeerConfiguracion();
                            if (nx0410 != null && nx0410.DireccionMAC == DireccionMAC)
                            {
                                // Major is the integer quotient and minor the remainder padded to
                                // two digits, so NumeroVersion 1207 gives 12 and 07, stored as
                                // 12.07.
                                nx0410.VersionFW = (this.NumeroVersion / 100).ToString() + "." + (this.NumeroVersion % 100).ToString("D2");
                                nx0410.Configurado = value.Value;
                                rec.EscribirConfiguracion(nx0410);
                                bd.SubmitChanges();
                                break;
                            }
                        }
                    }
                    else if (VersionHardware == 1)
                    {
                        foreach (REC_Recurso rec in bd.REC_Recursos.Where(r => r.IDTipoRecurso == -49).ToList())
                        {

                            NX0346 nx0346 = (NX0346)rec.LeerConfiguracion();

                            if (nx0346 != null && nx0346.DireccionMAC == DireccionMAC)
                            {
                                nx0346.Configurado = value.Value;
                                rec.EscribirConfiguracion(nx0346);
                                bd.SubmitChanges();
                                break;
                            }
                        }
                    }
                }
                this._Configurado = value;
            }
        }

        public bool ModificadaConfiguracion
        {
            get { return _ModificadaConfiguracion; }
            set { _ModificadaConfiguracion = value; }
        }

        public DateTime FechaUltimaDescarga
        {
            get { return _FechaUltimaDescarga; }
            set { _FechaUltimaDescarga = value; }
        }

        public DateTime FechaUltimaActualizacion
        {
            get { return _FechaUltimaActualización; }
            set { _FechaUltimaActualización = value; }
        }
        /// <summary>
        /// Write-only static notifier. The constructor copies it into
        /// EstadoConcentrador.Notificador, so it must be set before any Concentrador is created.
        /// CambiarEstado() reports each change of state type through it.
        /// </summary>
        public static NotificadorInterfaz Notificador { set { _Notificador = value; } }

        public MySqlConnection SqlConexion
        {
            get { return _SqlConexion; }
            set { _SqlConexion = value; }
        }
        /// <summary>
        /// Exposes the reader opened by GetDataReader. Replacing it here does not close the reader
        /// it held before.
        /// </summary>
        public MySqlDataReader SqlDataAdapter
        {
            get { return _SqlDataReader; }
            set { _SqlDataReader = value; }
        }
        public ComunicacionUDP ComunicacionUDP
        {
            get { return _ComunicacionUDP; }
            set { _ComunicacionUDP = value; }
        }
        public int NumeroVersion
        {
            get { return _NumeroVersion; }
            set { _NumeroVersion = value; }
        }
        public object ProgramacionVisitas = new object();

        #endregion
        /// <summary>
        /// Sets the default timers and creates empty element, parameter, connection and permission
        /// lists. The SQL connection, UDP channel and state are left unset, and Actualizar does
        /// nothing until Iniciar has chosen a state.
        /// </summary>
        public Concentrador()
        {
            //Establecer la configuración de tiempos para los estados
            EstadoConcentrador.Notificador = _Notificador;
            _NumSegundosActualizacion = 60;
            _NumSegundosDescarga = 10;
            _NumMinutosPonerHora = 60;

            //Construir la matriz de configuración
            _Elementos = new List<Elemento>();
            _Conexiones = new List<ConexionElementos>();
            _Parametros = new List<ParametroElemento>();
            _Calendarios = new ListaObjetosHX();
            _Reglas = new ListaObjetosHX();
            _Horarios = new ListaObjetosHX();
            _TiposDia = new ListaObjetosHX();
            _TiposDiaInclusion = new ListaObjetosHX();
            _DiasEspeciales = new ListaObjetosHX();
            _Perfiles = new ListaObjetosHX();
            _TarjetasAcc = new ListaObjetosHX();
            _TarjetasPre = new ListaObjetosHX();
            _Tarjeteros = new ListaObjetosHX();
            _TarjeterosPerfiles = new ListaTarjeterosPerfilesHX();
            _PinesAcc = new ListaObjetosHX();
            _EtiquetasACT = new ListaObjetosHX();
            _LectoresACT = new ListaObjetosHX();
            _PerfilesACT = new ListaObjetosHX();
            _PerfilesLectoresACT = new ListaObjetosHX();


            //Inicializar la conexión con los recursos
            _SqlConexion = null;
            _SqlDataReader = null;

            _ProgramarPermisos = false;

        }
        //Métodos para construir la maqueta de la instalación
        public int GetNumElementos()
        {
            return _Elementos.Count;
        }
        /// <summary>
        /// These three methods and the Set overloads rebuild the installation model: clear the
        /// lists, then add each element, connection and parameter in turn. Nothing checks for
        /// duplicates, so an item added twice stays twice, and the FirstOrDefault lookups below
        /// resolve to the first copy.
        /// </summary>
        public void InicialializarElementos()
        {
            _Elementos.Clear();
        }
        public void InicialializarConexiones()
        {
            _Conexiones.Clear();
        }
        public void InicialializarParametros()
        {
            _Parametros.Clear();
        }
        public void Set(Elemento elemento)
        {
            _Elementos.Add(elemento);
        }
        public void Set(ConexionElementos conexion)
        {
            _Conexiones.Add(conexion);
        }

        public void Set(ParametroElemento parametro)
        {
            _Parametros.Add(parametro);
        }
        /// <summary>
        /// Copies each element's serial-number parameter (IdParametro 0) into Elemento.NumeroSerie.
        /// For most element types, the loop breaks after the first such parameter, so that one
        /// wins. For an NX0346 main reader, the loop breaks only when the value parses as an int
        /// whose top byte is not 12. When the top byte is 12 or the value doesn't parse, later
        /// parameters keep overwriting, so the last one wins.
        /// </summary>
        public void ActualizarNumeroSerieElementos()
        {
            foreach (Elemento elemento in _Elementos)
            {
                foreach (ParametroElemento parametro in _Parametros.Where(x => x.IdParametro == 0 && x.IdElemento == elemento.Identificador))
                {
                    elemento.NumeroSerie = parametro.valor;
                    //Dos formatos de Nº Serie/Versión de los dispositivos NX0346: 
                    //• Versión v1.0 de NX0346 consta de 1 byte de familia más 3 bytes para el número de serie, ej 034611223344
                    //• A partir de la v1.3 de NX0346, el valor 12 en el byte más significativo indica que se ha adoptado 
                    //  un formato de 1 byte de familia, 1 byte de versión y 2 bytes de Nº Serie, ej: 0346010233BC
                    if (elemento.IdTipo == (int)enumTipoElemento.NX0346_LectorPrincipal)  //Lector Principal
                    {
                        int id;
                        if (int.TryParse(parametro.valor, out id))
                        {
                            // Top byte test: for 201326593 (0x0C000001), shifting right 24 bits
                            // and masking with 0xFF gives 12, so the search goes on. For 34611 the
                            // result is 0, and the loop stops.
                            if (((id >> 24) & 0xFF) != 12)  //formato de Nº Serie de versión 1.0 del NX0346
                                break;
                        }
                    }
                    else
                        break;
                }
            }
        }
        /// <summary>
        /// First NX0410 main active reader with this serial number, or null.
        /// </summary>
        public Elemento GetTarjeteroByNumeroSerie(string numeroSerie)
        {
            return _Elementos.FirstOrDefault(x => x.NumeroSerie == numeroSerie && x.IdTipo == (int)enumTipoElemento.NX0410_LectorPrincipalActivos);
        }
        /// <summary>
        /// Same lookup restricted to NX0410 UCR active readers.
        /// </summary>
        public Elemento GetLectorActivosByNumeroSerie(string numeroSerie)
        {
            return _Elementos.FirstOrDefault(x => x.NumeroSerie == numeroSerie && x.IdTipo == (int)enumTipoElemento.NX0410_LectorUCRActivos);
        }
        /// <summary>
        /// First NX0410 active checkpoint element, whatever its serial, or null when the model has
        /// none.
        /// </summary>
        public Elemento GetPuntoControlActivos()
        {
            return _Elementos.FirstOrDefault(x => x.IdTipo == (int)enumTipoElemento.NX0410_PuntoControlActivos);
        }
        /// <summary>
        /// Returns true when idCalendario differs from the stored free-access calendar 1 parameter.
        /// No parameter with id 0 gives false, and no parameter with a non-zero id gives true. With
        /// stored 3, idCalendario 3 gives false and 4 gives true. An unparseable stored value
        /// always gives true.
        /// </summary>
        public bool CalendarioAccesoLibre_1(int idElemento, int idCalendario)
        {
            ParametroElemento parametro = _Parametros.FirstOrDefault(x => x.IdElemento == idElemento && x.IdParametro == (int)enumParametro.NX0346_CalendarioAccesoLibre_1);
            int imodoActual;
            if ((parametro == null) && (idCalendario == 0))
                return false;
            if ((parametro == null) && (idCalendario != 0))
                return true;
            if (int.TryParse(parametro.valor, out imodoActual))
            {
                if (imodoActual == idCalendario)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Same comparison as CalendarioAccesoLibre_1, made against the calendar 2 parameter.
        /// </summary>
        public bool CalendarioAccesoLibre_2(int idElemento, int idCalendario)
        {
            ParametroElemento parametro = _Parametros.FirstOrDefault(x => x.IdElemento == idElemento && x.IdParametro == (int)enumParametro.NX0346_CalendarioAccesoLibre_2);
            int imodoActual;
            if (parametro == null && idCalendario == 0)
                return false;
            if (parametro == null && idCalendario != 0)
                return true;
            if (int.TryParse(parametro.valor, out imodoActual))
            {
                if (imodoActual == idCalendario)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Same comparison, made against the calendar 3 parameter.
        /// </summary>
        public bool CalendarioAccesoLibre_3(int idElemento, int idCalendario)
        {
            ParametroElemento parametro = _Parametros.FirstOrDefault(x => x.IdElemento == idElemento && x.IdParametro == (int)enumParametro.NX0346_CalendarioAccesoLibre_3);
            int imodoActual;
            if (parametro == null && idCalendario == 0)
                return false;
            if (parametro == null && idCalendario != 0)
                return true;
            if (int.TryParse(parametro.valor, out imodoActual))
            {
                if (imodoActual == idCalendario)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Compares an alarm input reported by a reader against the model and returns true when
        /// they differ. The reader is found through the parameter whose value equals its serial,
        /// and that parameter's element holds the expected entry serial and position. Only a full
        /// match returns false, and it also flags the element as processed.
        /// </summary>
        public bool GestionIncidencia(string numSerieLector, string numeroSerieIncidencia, int posicionIncidencia)
        {
            //Buscar lector
            ParametroElemento parametro = _Parametros.FirstOrDefault(x => x.valor == numSerieLector && x.IdParametro == (int)enumParametro.NX0346_NumSerieLectorAlarma);

            //Limpiar numero de serie entrada y posicion entrada
            if (numeroSerieIncidencia == "")
                numeroSerieIncidencia = null;
            // A zero position also counts as no entry, so an empty serial and a zero position both
            // leave numeroSerieIncidencia null.
            if (posicionIncidencia == 0)
                numeroSerieIncidencia = null;

            // Unknown reader: it counts as a difference only if an entry was reported.
            if (parametro == null)
                return numeroSerieIncidencia != null;
            int id_elemento = parametro.IdElemento;

            //Buscar numserie entrada leída
            parametro = _Parametros.FirstOrDefault(x => x.IdElemento == id_elemento && x.IdParametro == (int)enumParametro.NX0346_NumSerieEntradaAlarma);
            // Serial comparison with nulls. Both absent is a match. One absent, or two differing
            // values, is a difference.
            if (parametro == null && numeroSerieIncidencia == null)
                return false;
            if (parametro != null && numeroSerieIncidencia == null)
                return true;
            if (parametro == null && numeroSerieIncidencia != null)
                return true;
            if (parametro.valor != numeroSerieIncidencia)
                return true;

            //Buscar posicion entrada leída
            parametro = _Parametros.FirstOrDefault(x => x.IdElemento == id_elemento && x.IdParametro == (int)enumParametro.NX0346_PosicionEntradaAlarma);
            // Without a position parameter, iposicion stays 0. A zero position was turned into a
            // null serial above, so any entry reaching here has a non-zero position, and a missing
            // parameter counts as a difference.
            int iposicion = 0;
            if (parametro != null && !int.TryParse(parametro.valor, out iposicion))
                return true;
            if (iposicion != posicionIncidencia)
                return true;

            Elemento e = _Elementos.FirstOrDefault(x => x.Identificador == id_elemento);
            e.procesado = true; //Para que no sea borrado de la estructura, y se pueda borrar más adelante si está inactiva

            return false;
        }
        /// <summary>
        /// Returns the first NX0346 alarm control element with this serial, but only if that
        /// element has a zone parameter. The loop returns on its first iteration, so later elements
        /// with the same serial are never examined.
        /// </summary>
        public Elemento GetAlarmaAccesos(string numSerie, int posicion)
        {
            foreach (Elemento elemento in _Elementos.Where(x => x.NumeroSerie == numSerie && x.IdTipo == (int)enumTipoElemento.NX0346_ControlAlarmaAccesos))
            {
                if (_Parametros.FirstOrDefault(x => x.IdElemento == elemento.Identificador && x.IdParametro == (int)enumParametro.NX0346_ZonaControlAlarmaAccesos) == null)
                    return null;
                return elemento;
            }
            return null;
        }
        /// <summary>
        /// Looks for a reader or keypad with serial numeroSerieEntrada that is wired from its relay
        /// output to relay 1 of a relay module. The module must have serial numeroSerieSalida and a
        /// PosicionRele parameter equal to posicionSalida. Both outs stay null unless such a
        /// connection exists, and the first match found is returned.
        /// </summary>
        public void GetSalidaConectadaTarjeteroAccesoPrincipal(string numeroSerieEntrada, string numeroSerieSalida, int posicionSalida, out Elemento entrada, out Elemento Salida)
        {
            entrada = null;
            Salida = null;
            foreach (Elemento elementoIn in _Elementos.Where(x => x.NumeroSerie == numeroSerieEntrada
                && (x.IdTipo == (int)enumTipoElemento.NX0346_LectorPrincipal || x.IdTipo == (int)enumTipoElemento.NX0346_TecladoRemoto
                || x.IdTipo == (int)enumTipoElemento.NX0410_LectorPrincipalActivos || x.IdTipo == (int)enumTipoElemento.NX0410_LectorUCRActivos
                || x.IdTipo == (int)enumTipoElemento.NX0410_TecladoActivos || x.IdTipo == (int)enumTipoElemento.NX0410_TecladoRemotoActivos)))
            {
                foreach (Elemento elementoOut in _Elementos.Where(x => x.NumeroSerie == numeroSerieSalida && x.IdTipo == (int)enumTipoElemento.NX0346_ModuloRele))
                {
                    // The position is compared as text against posicionSalida.ToString(), so a
                    // stored 02 does not match position 2.
                    if (_Parametros.FirstOrDefault(x => x.IdElemento == elementoOut.Identificador
                        && x.IdParametro == (int)enumParametro.NX0346_PosicionRele
                        && x.valor == posicionSalida.ToString()) != null)
                    {
                        if (_Conexiones.FirstOrDefault(x => x.IdElementoOrigen == elementoIn.Identificador
                            && x.IdElementoDestino == elementoOut.Identificador
                            && x.IdPosicionOrigen == (int)enumTipoConexionOrigen.NX0346_RELE
                            && x.IdPosicionDestino == (int)enumPosicionConexion.NX0346_RELE_1) != null)
                        {
                            entrada = elementoIn;
                            Salida = elementoOut;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same search as the Principal variant, but the connection must leave the input element
        /// from its second output, SALIDA_2.
        /// </summary>
        public void GetSalidaConectadaTarjeteroAccesoSecundario(string numeroSerieEntrada, string numeroSerieSalida, int posicionSalida, out Elemento entrada, out Elemento Salida)
        {
            entrada = null;
            Salida = null;
            foreach (Elemento elementoIn in _Elementos.Where(x => x.NumeroSerie == numeroSerieEntrada
                && (x.IdTipo == (int)enumTipoElemento.NX0346_LectorPrincipal || x.IdTipo == (int)enumTipoElemento.NX0346_TecladoRemoto
                || x.IdTipo == (int)enumTipoElemento.NX0410_LectorPrincipalActivos || x.IdTipo == (int)enumTipoElemento.NX0410_LectorUCRActivos
                || x.IdTipo == (int)enumTipoElemento.NX0410_TecladoActivos || x.IdTipo == (int)enumTipoElemento.NX0410_TecladoRemotoActivos)))
            {
                foreach (Elemento elementoOut in _Elementos.Where(x => x.NumeroSerie == numeroSerieSalida && x.IdTipo == (int)enumTipoElemento.NX0346_ModuloRele))
                {
                    if (_Parametros.FirstOrDefault(x => x.IdElemento == elementoOut.Identificador
                        && x.IdParametro == (int)enumParametro.NX0346_PosicionRele
                        && x.valor == posicionSalida.ToString()) != null)
                    {
                        if (_Conexiones.FirstOrDefault(x => x.IdElementoOrigen == elementoIn.Identificador
                            && x.IdElementoDestino == elementoOut.Identificador
                            && x.IdPosicionOrigen == (int)enumTipoConexionOrigen.NX0346_SALIDA_2
                            && x.IdPosicionDestino == (int)enumPosicionConexion.NX0346_RELE_1) != null)
                        {
                            entrada = elementoIn;
                            Salida = elementoOut;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Matches an integrator concentrator and a relay module at the given position that are
        /// joined by any connection, whatever its positions. There is no early return, so when
        /// several pairs match, the outs hold the last one found.
        /// </summary>
        public void GetSalidaConectadaLectorUCR(string numeroSerieEntrada, string numeroSerieSalida, int posicionSalida, out Elemento entrada, out Elemento Salida)
        {
            entrada = null;
            Salida = null;
            foreach (Elemento elementoIn in _Elementos.Where(x => x.NumeroSerie == numeroSerieEntrada
                && x.IdTipo == (int)enumTipoElemento.NX0346_Concentrador_Integrador))
            {
                foreach (Elemento elementoOut in _Elementos.Where(x => x.NumeroSerie == numeroSerieSalida && x.IdTipo == (int)enumTipoElemento.NX0346_ModuloRele))
                {
                    if (_Parametros.FirstOrDefault(x => x.IdElemento == elementoOut.Identificador
                        && x.IdParametro == (int)enumParametro.NX0346_PosicionRele
                        && x.valor == posicionSalida.ToString()) != null)
                    {
                        if (_Conexiones.FirstOrDefault(x => x.IdElementoOrigen == elementoIn.Identificador
                            && x.IdElementoDestino == elementoOut.Identificador) != null)
                        {
                            entrada = elementoIn;
                            Salida = elementoOut;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Matches an input concentrator at posicionEntrada and a relay module at posicionSalida,
        /// joined by a connection from the former to the latter; connection positions are not
        /// checked. As in GetSalidaConectadaLectorUCR, the last matching pair wins.
        /// </summary>
        public void GetSalidaConectadaEntrada(string numeroSerieEntrada, int posicionEntrada, string numeroSerieSalida, int posicionSalida, out Elemento entrada, out Elemento Salida)
        {
            entrada = null;
            Salida = null;
            //Buscar el elemento concentrador que está de entrada y la posición de entrada
            foreach (Elemento elementoIn in _Elementos.Where(x => x.NumeroSerie == numeroSerieEntrada && x.IdTipo == (int)enumTipoElemento.NX0346_Concentrador_Entradas))
            {
                if (_Parametros.FirstOrDefault(x => x.IdElemento == elementoIn.Identificador
                    && x.IdParametro == (int)enumParametro.NX0346_PosicionEntrada
                    && x.valor == posicionEntrada.ToString()) != null)
                {
                    //Por cada relé conectado a esa entrada, comprobar si corresponde con la posición de salida que se ha indicado
                    foreach (Elemento elementoOut in _Elementos.Where(x => x.NumeroSerie == numeroSerieSalida && x.IdTipo == (int)enumTipoElemento.NX0346_ModuloRele))
                    {
                        if (_Parametros.FirstOrDefault(x => x.IdElemento == elementoOut.Identificador
                            && x.IdParametro == (int)enumParametro.NX0346_PosicionRele
                            && x.valor == posicionSalida.ToString()) != null)
                        {
                            if (_Conexiones.FirstOrDefault(x => x.IdElementoOrigen == elementoIn.Identificador
                                && x.IdElementoDestino == elementoOut.Identificador) != null)
                            {
                                entrada = elementoIn;
                                Salida = elementoOut;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Finds the element whose NumSerie parameter equals numeroSerie and reports whether its
        /// ModoECR agrees with invertirSalida. The result is true when mode 1 is stored and
        /// inversion is requested, or another mode is stored and inversion isn't. With no element
        /// the result is false. With an element but no ModoECR parameter it is !invertirSalida.
        /// </summary>
        public bool InvertirSalida(string numeroSerie, bool invertirSalida)
        {
            int modo;
            int idElementoAReactivar = 0;
            bool bEsHX = true;
            // Every matching serial parameter overwrites idElementoAReactivar, except that the
            // scan stops at the first one belonging to an NX0410 main active reader. Such a reader
            // therefore wins; otherwise the last match does.
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdParametro == (int)enumParametro.NX0346_NumSerie && param.valor == numeroSerie)
                {
                    idElementoAReactivar = param.IdElemento;
                    foreach (Elemento e in _Elementos)
                    {
                        if (e.Identificador == idElementoAReactivar && e.IdTipo == (int)enumTipoElemento.NX0410_LectorPrincipalActivos)
                        {
                            bEsHX = false;
                            break;
                        }
                    }
                    if (bEsHX == false)
                        break;
                }
            }

            if (idElementoAReactivar == 0)
                return false;

            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElementoAReactivar)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_ModoECR)
                    {
                        modo = 1;
                        // int.TryParse sets modo to 0 when parsing fails, so the 1 assigned just
                        // before never survives a bad value. A stored x with invertirSalida false
                        // therefore yields true.
                        int.TryParse(param.valor, out modo);
                        return ((modo == 1) == (invertirSalida == true));
                    }
                }
            }
            return !invertirSalida;
        }
        /// <summary>
        /// Returns true when the stored reopening time differs from numSegundos or is missing, and
        /// only the first parameter that parses is compared. The later checks for opening mode,
        /// stay times, security mode, pulse time and time between checks follow the same rule for
        /// their own parameter.
        /// </summary>
        public bool ComprobarTiempoReapertura(int idElemento, int numSegundos)
        {
            int seg;
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElemento)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_TiempoReapertura)
                    {
                        if (int.TryParse(param.valor, out seg))
                        {
                            return !(numSegundos == seg);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Unlike the other checks, a missing IP parameter returns false. Only a stored address
        /// whose text differs from direccionIP counts as a change.
        /// </summary>
        public bool ComprobarDireccionIP(int idElemento, string direccionIP)
        {
            foreach (ParametroElemento param in _Parametros.Where(x => x.IdElemento == idElemento))
            {
                if (param.IdParametro == (int)enumParametro.NX0410_DireccionIP)
                {
                    return (param.valor != direccionIP);
                }
            }
            return false;
        }
        /// <summary>
        /// Works in the opposite sense to the other checks. It returns false as soon as the pulse
        /// count, ON duration or OFF duration differs from a parsed stored value. It returns true
        /// when all parsed values agree or are absent.
        /// </summary>
        public bool ComprobarParametrosAcceso(int idElemento, int numeroPulsos, double duracionPulsoON, double duracionPulsoOFF)
        {
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElemento)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_NumPulsosAccesopuerta)
                    {
                        int nump;
                        if (int.TryParse(param.valor, out nump))
                        {
                            if (numeroPulsos != nump)
                                return false;
                        }
                    }
                    else if (param.IdParametro == (int)BD.enumParametro.NX0346_DuracionPulsoON)
                    {
                        double duraPon;
                        // double.TryParse follows the current culture's decimal separator, and the
                        // comparison below is exact, so a stored 0,5 parses only where a comma is
                        // the separator.
                        if (double.TryParse(param.valor, out duraPon))
                        {
                            if (duracionPulsoON != duraPon)
                                return false;
                        }
                    }
                    else if (param.IdParametro == (int)BD.enumParametro.NX0346_DuracionPulsoOFF)
                    {
                        double duraPoff;
                        if (double.TryParse(param.valor, out duraPoff))
                        {
                            if (duracionPulsoOFF != duraPoff)
                                return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Index-based access for callers that walk the model. An index past the end gives null,
        /// while a negative index makes the list throw ArgumentOutOfRangeException.
        /// </summary>
        public Elemento GetElementoByIndice(int indice)
        {
            if (indice >= _Elementos.Count)
                return null;
            return _Elementos[indice];
        }
        /// <summary>
        /// These three methods clear the processed flag on every element, parameter and connection.
        /// Matching code such as GestionIncidencia sets the flag again on the items it confirms.
        /// </summary>
        public void MarcarElementosComoNoProcesados()
        {
            foreach (Elemento e in _Elementos)
            {
                e.procesado = false;
            }
        }
        public void MarcarParametrosComoNoProcesados()
        {
            foreach (ParametroElemento e in _Parametros)
            {
                e.procesado = false;
            }
        }
        public void MarcarConexionesComoNoProcesadas()
        {
            foreach (ConexionElementos e in _Conexiones)
            {
                e.procesado = false;
            }
        }
        public int GetNumConexiones()
        {
            return _Conexiones.Count;
        }
        /// <summary>
        /// Same bounds rule as GetElementoByIndice.
        /// </summary>
        public ConexionElementos GetConexionByIndice(int indice)
        {
            if (indice >= _Conexiones.Count)
                return null;
            return _Conexiones[indice];
        }
        /// <summary>
        /// Requires an exact match on all four endpoints and returns the first such connection, or
        /// null.
        /// </summary>
        public ConexionElementos GetConexionByElementos(int idOrigen, int posicionOrigen, int idDestino, int posicionDestino)
        {
            foreach (ConexionElementos e in _Conexiones)
            {
                if (e.IdElementoOrigen == idOrigen && e.IdPosicionOrigen == posicionOrigen && e.IdElementoDestino == idDestino && e.IdPosicionDestino == posicionDestino)
                    return e;
            }
            return null;
        }
        public int GetNumParametros()
        {
            return _Parametros.Count;
        }
        public ParametroElemento GetParametroByIndice(int indice)
        {
            if (indice >= _Parametros.Count)
                return null;
            return _Parametros[indice];
        }
        /// <summary>
        /// Per-element count, meant to be paired with GetParametroByIndice(idElemento, indice).
        /// </summary>
        public int GetNumParametros(int idElemento)
        {
            return _Parametros.Where(x => x.IdElemento == idElemento).Count();
        }
        public ParametroElemento GetParametroByIndice(int idElemento, int indice)
        {
            if (indice >= _Parametros.Where(x => x.IdElemento == idElemento).Count())
                return null;
            // The index counts only this element's parameters, in list order. Index 1 is the
            // element's second parameter even when other elements' parameters sit between them in
            // _Parametros.
            return _Parametros.Where(x => x.IdElemento == idElemento).ToList<ParametroElemento>()[indice];
        }

        /// <summary>
        /// Closes any previous reader and connection before opening a new one, because the instance
        /// keeps a single connection. The connection targets the NexControl database at
        /// DireccionIP, which must be set first. Errors from Open are not caught here.
        /// </summary>
        public void EstablecerConexion()
        {
            if (_SqlConexion != null)
            {
                if(_SqlDataReader != null)
                    _SqlDataReader.Close();
                _SqlConexion.Close();
                _SqlDataReader = null;
                _SqlConexion = null;
            }
            string connectionString = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};",
                DireccionIP, "NexControl", "usuario", "PASSWORD_PLACEHOLDER");
            this._SqlConexion = new MySqlConnection(connectionString);
            this._SqlConexion.Open();
        }
        public MySqlDataReader GetDataReader(string instruccionSQL)
        {
            // Closing the old reader first matters because MySqlConnection allows only one open
            // data reader at a time. The returned reader is also kept in _SqlDataReader, so the
            // next call or CerrarDataReader can close it.
            CerrarDataReader();
            using (MySqlCommand command = new MySqlCommand(instruccionSQL, _SqlConexion))
            {
                this._SqlDataReader = command.ExecuteReader();
                return this._SqlDataReader;
            }
        }
        /// <summary>
        /// Can be called with no reader open, in which case it only resets the field.
        /// </summary>
        public void CerrarDataReader()
        {
            if (_SqlDataReader != null)
                _SqlDataReader.Close();
            _SqlDataReader = null;
        }

        //Implementación de los estados por los que se pasa
        public void Iniciar()
        {
            // Chooses the starting state from the flags. ConfiguradoCOM false gives
            // EstadoConfigurarCOM; otherwise Configurado false gives EstadoConfigurar; otherwise
            // the result is EstadoLeerPermisos, including when both flags are null. No previous
            // state is deactivated and no notification is sent.
            if (ConfiguradoCOM == false)
            {
                _Estado = new EstadoConfigurarCOM(this);
            }
            else if (Configurado == false)
                _Estado = new EstadoConfigurar(this);
            else
                _Estado = new EstadoLeerPermisos(this);
            _Estado.Activar();
        }

        public void Actualizar()
        {
            // Ticks that arrive before Iniciar are ignored.
            if (_Estado != null)
                _Estado.OnMetodoPeriodico();
        }
        /// <summary>
        /// Calls Inicializar on each of the twelve ACC lists and leaves the four ACT lists
        /// untouched.
        /// </summary>
        public void InicializarObjetosACCHX()
        {
            //Los he de inicializar con la hora del sistema
            //Los Ids han de empezar en 1, así que no puede ser 0 el UltimoIdentificadorAsignado
            _Calendarios.Inicializar();
            _Reglas.Inicializar();
            _Horarios.Inicializar();
            _TiposDia.Inicializar();
            _TiposDiaInclusion.Inicializar();
            _DiasEspeciales.Inicializar();
            _Perfiles.Inicializar();
            _TarjetasAcc.Inicializar();
            _TarjetasPre.Inicializar();
            _Tarjeteros.Inicializar();
            _TarjeterosPerfiles.Inicializar();
            _PinesAcc.Inicializar();
        }
        /// <summary>
        /// ACT counterpart, covering only the four ACT lists.
        /// </summary>
        public void InicializarObjetosACTHX()
        {
            _EtiquetasACT.Inicializar();
            _LectoresACT.Inicializar();
            _PerfilesACT.Inicializar();
            _PerfilesLectoresACT.Inicializar();
        }
        /// <summary>
        /// First half of a reload: mark everything, let the reload flag what it keeps, then
        /// EliminarObjetosACCHXNoProcesados removes what is still unflagged. The ACT group has its
        /// own matching pair of methods.
        /// </summary>
        public void MarcarObjetosACCHXNoProcesados()
        {
            this._Calendarios.MarcarNoProcesados();
            this._Reglas.MarcarNoProcesados();
            this._Horarios.MarcarNoProcesados();
            this._TiposDia.MarcarNoProcesados();
            this._TiposDiaInclusion.MarcarNoProcesados();
            this._DiasEspeciales.MarcarNoProcesados();
            this._Perfiles.MarcarNoProcesados();
            this._TarjetasAcc.MarcarNoProcesados();
            this._TarjetasPre.MarcarNoProcesados();
            this._Tarjeteros.MarcarNoProcesados();
            this._TarjeterosPerfiles.MarcarNoProcesados();
            this._PinesAcc.MarcarNoProcesados();
        }
        public void MarcarObjetosACTHXNoProcesados()
        {
            this._EtiquetasACT.MarcarNoProcesados();
            this._LectoresACT.MarcarNoProcesados();
            this._PerfilesACT.MarcarNoProcesados();
            this._PerfilesLectoresACT.MarcarNoProcesados();
        }
        public void EliminarObjetosACCHXNoProcesados()
        {
            this._Calendarios.EliminarNoProcesados();
            this._Reglas.EliminarNoProcesados();
            this._Horarios.EliminarNoProcesados();
            this._TiposDia.EliminarNoProcesados();
            this._TiposDiaInclusion.EliminarNoProcesados();
            this._DiasEspeciales.EliminarNoProcesados();
            this._Perfiles.EliminarNoProcesados();
            this._TarjetasAcc.EliminarNoProcesados();
            this._TarjetasPre.EliminarNoProcesados();
            this._Tarjeteros.EliminarNoProcesados();
            this._TarjeterosPerfiles.EliminarNoProcesados();
            this._PinesAcc.EliminarNoProcesados();
        }
        public void EliminarObjetosACTHXNoProcesados()
        {
            this._EtiquetasACT.EliminarNoProcesados();
            this._LectoresACT.EliminarNoProcesados();
            this._PerfilesACT.EliminarNoProcesados();
            this._PerfilesLectoresACT.EliminarNoProcesados();
        }
        /// <summary>
        /// Routes the object to its list by runtime type, using is-checks in a fixed order. A
        /// subclass goes to the first list whose type it derives from, and objects of any other
        /// type are silently ignored. TarjeteroPerfilHX is cast first because its list takes that
        /// type in its own Set.
        /// </summary>
        public void Set(ObjetoHX objeto)
        {
            if (objeto is CalendarioHX)
                this._Calendarios.Set(objeto);
            else if (objeto is ReglaHX)
                this._Reglas.Set(objeto);
            else if (objeto is HorarioHX)
                this._Horarios.Set(objeto);
            else if (objeto is TipoDiaHX)
                this._TiposDia.Set(objeto);
            else if (objeto is TipoDiaInclusionHX)
                this._TiposDiaInclusion.Set(objeto);
            else if (objeto is DiaEspecialHX)
                this._DiasEspeciales.Set(objeto);
            else if (objeto is PerfilHX)
                this._Perfiles.Set(objeto);
            else if (objeto is TarjetaAccHX)
                this._TarjetasAcc.Set(objeto);
            else if (objeto is TarjetaPreHX)
                this._TarjetasPre.Set(objeto);
            else if (objeto is TarjeteroHX)
                this._Tarjeteros.Set(objeto);
            else if (objeto is TarjeteroPerfilHX)
                this._TarjeterosPerfiles.Set(objeto as TarjeteroPerfilHX);
            else if (objeto is PinAccHX)
                this._PinesAcc.Set(objeto);
            else if (objeto is EtiquetaActHX)
                this._EtiquetasACT.Set(objeto);
            else if (objeto is LectorActHX)
                this._LectoresACT.Set(objeto);
            else if (objeto is PerfilActHX)
                this._PerfilesACT.Set(objeto);
            else if (objeto is PerfilLectorActHX)
                this._PerfilesLectoresACT.Set(objeto);
            else
                return;
        }
        /// <summary>
        /// Unlike Set, this method compares the Type exactly, so passing a derived type returns
        /// null, as does a type not listed.
        /// </summary>
        public ObjetoHX GetByIdentificador(int identificador, Type tipo)
        {
            if (tipo == typeof(CalendarioHX))
                return this._Calendarios.GetByIdentificador(identificador);
            else if (tipo == typeof(ReglaHX))
                return this._Reglas.GetByIdentificador(identificador);
            else if (tipo == typeof(HorarioHX))
                return this._Horarios.GetByIdentificador(identificador);
            else if (tipo == typeof(TipoDiaHX))
                return this._TiposDia.GetByIdentificador(identificador);
            else if (tipo == typeof(TipoDiaInclusionHX))
                return this._TiposDiaInclusion.GetByIdentificador(identificador);
            else if (tipo == typeof(DiaEspecialHX))
                return this._DiasEspeciales.GetByIdentificador(identificador);
            else if (tipo == typeof(PerfilHX))
                return this._Perfiles.GetByIdentificador(identificador);
            else if (tipo == typeof(TarjetaAccHX))
                return this._TarjetasAcc.GetByIdentificador(identificador);
            else if (tipo == typeof(TarjetaPreHX))
                return this._TarjetasPre.GetByIdentificador(identificador);
            else if (tipo == typeof(TarjeteroHX))
                return this._Tarjeteros.GetByIdentificador(identificador);
            else if (tipo == typeof(TarjeteroPerfilHX))
                return this._TarjeterosPerfiles.GetByIdentificador(identificador);
            else if (tipo == typeof(PinAccHX))
                return this._PinesAcc.GetByIdentificador(identificador);
            else if (tipo == typeof(EtiquetaActHX))
                return this._EtiquetasACT.GetByIdentificador(identificador);
            else if (tipo == typeof(LectorActHX))
                return this._LectoresACT.GetByIdentificador(identificador);
            else if (tipo == typeof(PerfilActHX))
                return this._PerfilesACT.GetByIdentificador(identificador);
            else if (tipo == typeof(PerfilLectorActHX))
                return this._PerfilesLectoresACT.GetByIdentificador(identificador);
            return null;
        }
        /// <summary>
        /// Linear scan of the ACC cards for one whose Codigo equals the given number. It finds the
        /// same object GetTarjetaByCodigo would, typed as ObjetoHX.
        /// </summary>
        public ObjetoHX GetTelefonoByCodigo(string telefono)
        {
            int numElementos = _TarjetasAcc.GetNumElementos();
            for (int i = 0; i < numElementos; i++)
            {
                ObjetoHX o = _TarjetasAcc.GetByComponente(i);
                if (o is TarjetaAccHX)
                {
                    TarjetaAccHX t = o as TarjetaAccHX;
                    if (t.Codigo == telefono)
                    {
                        return o;
                    }
                }
            }
            return null;
        }
        public TarjetaAccHX GetTarjetaByCodigo(string codigo)
        {
            int numElementos = _TarjetasAcc.GetNumElementos();
            for (int i = 0; i < numElementos; i++)
            {
                ObjetoHX o = _TarjetasAcc.GetByComponente(i);
                if (o is TarjetaAccHX)
                {
                    TarjetaAccHX t = o as TarjetaAccHX;
                    if (t.Codigo == codigo)
                    {
                        return (TarjetaAccHX)o;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Linear scan of the PIN list for the first PIN tied to idTarjeta, or null.
        /// </summary>
        public PinAccHX GetPinByIdTarjeta(int idTarjeta)
        {
            int numElementos = _PinesAcc.GetNumElementos();
            for (int i = 0; i < numElementos; i++)
            {
                ObjetoHX o = _PinesAcc.GetByComponente(i);
                PinAccHX p = o as PinAccHX;
                if (p.IdTarjeta == idTarjeta)
                {
                    return (PinAccHX)o;
                }
            }
            return null;
        }
        /// <summary>
        /// Same scan, matching the PIN text exactly.
        /// </summary>
        public PinAccHX GetPinByCodigo(string codigo)
        {
            int numElementos = _PinesAcc.GetNumElementos();
            for (int i = 0; i < numElementos; i++)
            {
                ObjetoHX o = _PinesAcc.GetByComponente(i);
                PinAccHX p = o as PinAccHX;
                if (p.PIN == codigo)
                {
                    return (PinAccHX)o;
                }
            }
            return null;
        }
        /// <summary>
        /// Index-based access into the list for tipo; pair it with GetNumElementos(tipo) to walk a
        /// list. Types not listed give null.
        /// </summary>
        public ObjetoHX GetByComponente(int indice, Type tipo)
        {
            if (tipo == typeof(CalendarioHX))
                return this._Calendarios.GetByComponente(indice);
            if (tipo == typeof(ReglaHX))
                return this._Reglas.GetByComponente(indice);
            if (tipo == typeof(HorarioHX))
                return this._Horarios.GetByComponente(indice);
            if (tipo == typeof(TipoDiaHX))
                return this._TiposDia.GetByComponente(indice);
            if (tipo == typeof(TipoDiaInclusionHX))
                return this._TiposDiaInclusion.GetByComponente(indice);
            if (tipo == typeof(DiaEspecialHX))
                return this._DiasEspeciales.GetByComponente(indice);
            if (tipo == typeof(PerfilHX))
                return this._Perfiles.GetByComponente(indice);
            if (tipo == typeof(TarjetaAccHX))
                return this._TarjetasAcc.GetByComponente(indice);
            if (tipo == typeof(TarjetaPreHX))
                return this._TarjetasPre.GetByComponente(indice);
            if (tipo == typeof(TarjeteroHX))
                return this._Tarjeteros.GetByComponente(indice);
            if (tipo == typeof(TarjeteroPerfilHX))
                return this._TarjeterosPerfiles.GetByComponente(indice);
            if (tipo == typeof(PinAccHX))
                return this._PinesAcc.GetByComponente(indice);
            if (tipo == typeof(EtiquetaActHX))
                return this._EtiquetasACT.GetByComponente(indice);
            if (tipo == typeof(LectorActHX))
                return this._LectoresACT.GetByComponente(indice);
            if (tipo == typeof(PerfilActHX))
                return this._PerfilesACT.GetByComponente(indice);
            if (tipo == typeof(PerfilLectorActHX))
                return this._PerfilesLectoresACT.GetByComponente(indice);
            return null;
        }
        /// <summary>
        /// Types not listed give 0, so a loop over an unknown type does nothing.
        /// </summary>
        public int GetNumElementos(Type tipo)
        {
            if (tipo == typeof(CalendarioHX))
                return this._Calendarios.GetNumElementos();
            if (tipo == typeof(ReglaHX))
                return this._Reglas.GetNumElementos();
            if (tipo == typeof(HorarioHX))
                return this._Horarios.GetNumElementos();
            if (tipo == typeof(TipoDiaHX))
                return this._TiposDia.GetNumElementos();
            if (tipo == typeof(TipoDiaInclusionHX))
                return this._TiposDiaInclusion.GetNumElementos();
            if (tipo == typeof(DiaEspecialHX))
                return this._DiasEspeciales.GetNumElementos();
            if (tipo == typeof(PerfilHX))
                return this._Perfiles.GetNumElementos();
            if (tipo == typeof(TarjetaAccHX))
                return this._TarjetasAcc.GetNumElementos();
            if (tipo == typeof(TarjetaPreHX))
                return this._TarjetasPre.GetNumElementos();
            if (tipo == typeof(TarjeteroHX))
                return this._Tarjeteros.GetNumElementos();
            if (tipo == typeof(TarjeteroPerfilHX))
                return this._TarjeterosPerfiles.GetNumElementos();
            if (tipo == typeof(PinAccHX))
                return this._PinesAcc.GetNumElementos();
            if (tipo == typeof(EtiquetaActHX))
                return this._EtiquetasACT.GetNumElementos();
            if (tipo == typeof(LectorActHX))
                return this._LectoresACT.GetNumElementos();
            if (tipo == typeof(PerfilActHX))
                return this._PerfilesACT.GetNumElementos();
            if (tipo == typeof(PerfilLectorActHX))
                return this._PerfilesLectoresACT.GetNumElementos();
            return 0;
        }
        /// <summary>
        /// Looks up a tarjetero/perfil link by both ids.
        /// </summary>
        public ObjetoHX GetByIdentificador(int idTarjetero, int idPerfil)
        {
            return this._TarjeterosPerfiles.GetByIdentificador(idTarjetero, idPerfil);
        }

        public bool ConfigurarCOM()
        {
            // Passes on the UDP layer's result unchanged.
            if (!_ComunicacionUDP.ConfigurarCOM(this)) return false;

            return true;
        }
        /// <summary>
        /// Sends a reset and then sets the clock. The result is true whatever the two calls do,
        /// unless they throw.
        /// </summary>
        public bool ResetearNX0410()
        {
            _ComunicacionUDP.ResetearNX0410(this);
            _ComunicacionUDP.PonerHora(this);
            return true;
        }
        /// <summary>
        /// Same reset-then-set-clock sequence, applied to the application.
        /// </summary>
        public bool ResetearAplicacion()
        {
            _ComunicacionUDP.ResetearAplicacion(this);
            _ComunicacionUDP.PonerHora(this);
            return true;
        }
        /// <summary>
        /// Jumps straight to any state type, bypassing the transition table. tipo needs a public
        /// constructor that takes a Concentrador, because Activator.CreateInstance passes this;
        /// otherwise it throws MissingMethodException. The new state is built before the old one is
        /// deactivated, and no notification is sent.
        /// </summary>
        public void CambiarEstado(Type tipo)
        {
            EstadoConcentrador anterior = _Estado;
            _Estado = (EstadoConcentrador)Activator.CreateInstance(tipo, this);
            anterior.Desactivar();
            _Estado.Activar();
        }

        /// <summary>
        /// Forced move to EstadoError, using the same build-deactivate-activate order and sending
        /// no notification. A later CambiarEstado() leads from it to EstadoLeerPermisos.
        /// </summary>
        public void CambiarEstadoError()
        {
            EstadoConcentrador anterior = _Estado;
            _Estado = new EstadoError(this);
            anterior.Desactivar();
            _Estado.Activar();
        }

        /// <summary>
        /// Advances along the state table: EstadoConfigurarCOM, EstadoConfigurar,
        /// EstadoLeerPermisos, EstadoLeerConfiguracion, EstadoActualizarConfiguracion,
        /// EstadoActualizarPermisos, EstadoReposo. EstadoError goes back to EstadoLeerPermisos.
        /// From EstadoReposo and EstadoDescargarInformacion, the next state depends on the
        /// forced-permissions flag and the timers. The notifier is told, and the states switched,
        /// only when the state type changes.
        /// </summary>
        public void CambiarEstado()
        {
            EstadoConcentrador anterior = _Estado;
            // The flag checks come first, so a false ConfiguradoCOM or Configurado overrides the
            // table whatever the current state is.
            if (ConfiguradoCOM == false)
                _Estado = new EstadoConfigurarCOM(this);
            else if (_Configurado == false)
                _Estado = new EstadoConfigurar(this);
            else if (_Estado is EstadoConfigurarCOM)
                _Estado = new EstadoConfigurar(this);
            else if (_Estado is EstadoConfigurar)
                _Estado = new EstadoLeerPermisos(this);
            else if (_Estado is EstadoError)
                _Estado = new EstadoLeerPermisos(this);
            else if (_Estado is EstadoLeerPermisos)
                _Estado = new EstadoLeerConfiguracion(this);
            else if (_Estado is EstadoLeerConfiguracion)
                _Estado = new EstadoActualizarConfiguracion(this);
            else if (_Estado is EstadoActualizarConfiguracion)
                _Estado = new EstadoActualizarPermisos(this);
            else if (_Estado is EstadoActualizarPermisos)
                _Estado = new EstadoReposo(this);
            else if (_Estado is EstadoDescargarInformacion)
            {
                // A forced permissions run takes priority over the timers. This branch returns
                // straight away, so the notification and Desactivar/Activar block at the end is
                // not reached for it.
                if (_ProgramarPermisos)
                {
                    _ProgramarPermisos = false;
                    _Estado = new EstadoActualizarPermisos(this);
                    return;
                }
                else
                    _Estado = new EstadoReposo(this);
            }
            else if (_Estado is EstadoReposo)
            {
                if (_ProgramarPermisos)
                {
                    _ProgramarPermisos = false;
                    _Estado = new EstadoActualizarPermisos(this);
                    return;
                }
                else
                {
                    DateTime ahora = DateTime.Now;
                    // finDescarga is the moment the next download became due.
                    DateTime finDescarga = FechaUltimaDescarga.AddSeconds(_NumSegundosDescarga);
                    bool esHoraDeDescargar = (ahora - FechaUltimaDescarga).TotalSeconds > _NumSegundosDescarga;
                    bool esHoraDeActualizar = (ahora - FechaUltimaActualizacion).TotalSeconds > _NumSegundosActualizacion;
                    // When both are due, the download wins only if it became due before the last
                    // update took place; otherwise the update goes first. Example: last download
                    // 12:00:00, last update 12:00:30, now 12:01:31. finDescarga is 12:00:10,
                    // earlier than 12:00:30, so the download runs. With the last update at
                    // 11:59:00 instead, the update runs.
                    if ((esHoraDeDescargar) && (esHoraDeActualizar))
                    {
                        if (finDescarga < FechaUltimaActualizacion)
                            esHoraDeActualizar = false;
                        else
                            esHoraDeDescargar = false;
                    }

                    // If neither is due, _Estado stays the same EstadoReposo object, so the check
                    // at the end sends no notification.
                    if (esHoraDeDescargar)
                        _Estado = new EstadoDescargarInformacion(this);
                    else if (esHoraDeActualizar)
                        _Estado = new EstadoActualizarConfiguracion(this);

                    //Se ponen en hora cada x minutos
                    if (((DateTime.Now - _FechaUltimaPonerHora).TotalMinutes > _NumMinutosPonerHora))
                    {
                        // The clock is set only on this EstadoReposo path. The first pass sets it
                        // at once, because _FechaUltimaPonerHora starts at DateTime.MinValue.
                        _ComunicacionUDP.PonerHora(this);
                        _FechaUltimaPonerHora = DateTime.Now;
                    }
                }
            }
            if (anterior != null)
            {
                // States are compared by type name. Moving to a fresh instance of the same type
                // therefore neither deactivates the old one nor activates the new one.
                if (anterior.GetType().ToString() != _Estado.GetType().ToString())
                {
                    _Notificador.NuevosEstadoDispositivo(Identificador, DireccionMAC, DireccionIP, _Estado.GetType().ToString());
                    anterior.Desactivar();
                    _Estado.Activar();
                }
            }
            else
            {
                // With no previous state, for example when CambiarEstado() runs before Iniciar,
                // the new state is announced and activated without deactivating anything.
                _Notificador.NuevosEstadoDispositivo(Identificador, DireccionMAC, DireccionIP, _Estado.GetType().ToString());
                _Estado.Activar();
            }
        }
        /// <summary>
        /// Same rule as ComprobarTiempoReapertura: true unless a parsed opening-mode parameter
        /// equals modoApertura.
        /// </summary>
        public bool ComprobarModoApertura(int idElemento, int modoApertura)
        {
            int modo;
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElemento)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_ModoApertura) //Modo apertura
                    {
                        if (int.TryParse(param.valor, out modo))
                        {
                            return !(modoApertura == modo);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// True unless the parsed minimum stay time equals tiempoMinimoPermanencia. Missing or
        /// unparseable values count as a difference.
        /// </summary>
        public bool ComprobarTiempoMinimoPermanencia(int idElemento, int tiempoMinimoPermanencia)
        {
            int t;
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElemento)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_TiempoMinimoPermanencia)
                    {
                        if (int.TryParse(param.valor, out t))
                        {
                            return !(tiempoMinimoPermanencia == t);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Maximum stay time counterpart, with the same rule.
        /// </summary>
        public bool ComprobarTiempoMaximoPermanencia(int idElemento, int tiempoMaximoPermanencia)
        {
            int t;
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElemento)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_TiempoMaxPermanencia)
                    {
                        if (int.TryParse(param.valor, out t))
                        {
                            return !(tiempoMaximoPermanencia == t);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Security mode counterpart, with the same rule.
        /// </summary>
        public bool ComprobarModoSeguridad(int idElemento, int modoSeguridad)
        {
            int modo;
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElemento)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_ModoSeguridad)
                    {
                        if (int.TryParse(param.valor, out modo))
                        {
                            return !(modoSeguridad == modo);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Compares against the pulse validity time parameter, with the same rule.
        /// </summary>
        public bool ComprobarTiempoPulsacion(int idElemento, int tiempoPulsacion)
        {
            int t;
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElemento)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_TiempoValidezPulso)
                    {
                        if (int.TryParse(param.valor, out t))
                        {
                            return !(tiempoPulsacion == t);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Compares against the second time-between-access-checks parameter, with the same rule.
        /// </summary>
        public bool ComprobarTiempoEntreComprobaciones(int idElemento, int tiempoEntreComprobaciones)
        {
            int t;
            foreach (ParametroElemento param in _Parametros)
            {
                if (param.IdElemento == idElemento)
                {
                    if (param.IdParametro == (int)BD.enumParametro.NX0346_TiempoEntreComprAccesos_2)
                    {
                        if (int.TryParse(param.valor, out t))
                        {
                            return !(tiempoEntreComprobaciones == t);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the call-control element reached from sensor idSensor at output numSalida. Only
        /// the first connection leaving that output is examined. If that connection leads to
        /// another kind of element, the result is null even when a later connection reaches a call
        /// control.
        /// </summary>
        internal Elemento GetControlLlamada(int idSensor, int numSalida)
        {
            foreach (ConexionElementos conexion in _Conexiones.Where(x => x.IdElementoOrigen == idSensor && x.IdPosicionOrigen == numSalida))
            {
                return _Elementos.FirstOrDefault(a => a.Identificador == conexion.IdElementoDestino && a.IdTipo == (int)enumTipoElemento.NX0346_ControlLlamada);
            }
            return null;
        }

       

        /// <summary>
        /// Video door reader variant: the connection must leave the reader from its second reader
        /// output. The destination position isn't checked, and the last matching pair wins.
        /// </summary>
        public void GetSalidaConectadaLectorCodigoPrincipal(string numeroSerieEntrada, string numeroSerieSalida, int posicionSalida, out Elemento entrada, out Elemento salida)
        {
            entrada = null;
            salida = null;
            foreach (Elemento elementoIn in _Elementos.Where(x => x.NumeroSerie == numeroSerieEntrada
                && (x.IdTipo == (int)enumTipoElemento.NX0346_LectorVideoPortero_v100)))
            {
                foreach (Elemento elementoOut in _Elementos.Where(x => x.NumeroSerie == numeroSerieSalida && x.IdTipo == (int)enumTipoElemento.NX0346_ModuloRele))
                {
                    if (_Parametros.FirstOrDefault(x => x.IdElemento == elementoOut.Identificador
                        && x.IdParametro == (int)BD.enumParametro.NX0346_PosicionRele
                        && x.valor == posicionSalida.ToString()) != null)
                    {
                        if (_Conexiones.FirstOrDefault(x => x.IdElementoOrigen == elementoIn.Identificador
                            && x.IdElementoDestino == elementoOut.Identificador
                            && x.IdPosicionOrigen == (int)BD.enumTipoConexionOrigen.NX0346_SALIDA_LECTORPORTERO_2) != null)
                        {
                            entrada = elementoIn;
                            salida = elementoOut;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same search, made through the third reader output.
        /// </summary>
        public void GetSalidaConectadaLectorCodigoSecundario(string numeroSerieEntrada, string numeroSerieSalida, int posicionSalida, out Elemento entrada, out Elemento salida)
        {
            entrada = null;
            salida = null;
            foreach (Elemento elementoIn in _Elementos.Where(x => x.NumeroSerie == numeroSerieEntrada && x.IdTipo == (int)enumTipoElemento.NX0346_LectorVideoPortero_v100))
            {
                foreach (Elemento elementoOut in _Elementos.Where(x => x.NumeroSerie == numeroSerieSalida && x.IdTipo == (int)enumTipoElemento.NX0346_ModuloRele))
                {
                    if (_Parametros.FirstOrDefault(x => x.IdElemento == elementoOut.Identificador
                        && x.IdParametro == (int)BD.enumParametro.NX0346_PosicionRele
                        && x.valor == posicionSalida.ToString()) != null)
                    {
                        if (_Conexiones.FirstOrDefault(x => x.IdElementoOrigen == elementoIn.Identificador
                            && x.IdElementoDestino == elementoOut.Identificador
                            && x.IdPosicionOrigen == (int)BD.enumTipoConexionOrigen.NX0346_SALIDA_LECTORPORTERO_3) != null)
                        {
                            entrada = elementoIn;
                            salida = elementoOut;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same search, made through the first reader output.
        /// </summary>
        public void GetSalidaConectadaLectorLlamada(string numeroSerieEntrada, string numeroSerieSalida, int posicionSalida, out Elemento entrada, out Elemento salida)
        {
            entrada = null;
            salida = null;
            foreach (Elemento elementoIn in _Elementos.Where(x => x.NumeroSerie == numeroSerieEntrada && x.IdTipo == (int)enumTipoElemento.NX0346_LectorVideoPortero_v100))
            {
                foreach (Elemento elementoOut in _Elementos.Where(x => x.NumeroSerie == numeroSerieSalida && x.IdTipo == (int)enumTipoElemento.NX0346_ModuloRele))
                {
                    if (_Parametros.FirstOrDefault(x => x.IdElemento == elementoOut.Identificador
                        && x.IdParametro == (int)BD.enumParametro.NX0346_PosicionRele
                        && x.valor == posicionSalida.ToString()) != null)
                    {
                        if (_Conexiones.FirstOrDefault(x => x.IdElementoOrigen == elementoIn.Identificador
                            && x.IdElementoDestino == elementoOut.Identificador
                            && x.IdPosicionOrigen == (int)BD.enumTipoConexionOrigen.NX0346_SALIDA_LECTORPORTERO_1) != null)
                        {
                            entrada = elementoIn;
                            salida = elementoOut;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True when no element has this identifier with this type, which covers both a differing
        /// stored type and a missing element.
        /// </summary>
        public bool ComprobarModeloAntena(int identificador, int idTipo)
        {
            return (_Elementos.FirstOrDefault(x => x.Identificador == identificador && x.IdTipo == idTipo) == null);
        }
        /// <summary>
        /// Compares the call-opening setting of the video door reader with this serial against
        /// aperturaPorLlamada, and returns false only when they agree. A stored 0 agrees with
        /// false, and any other stored value agrees with true. A missing reader or parameter
        /// returns true, so it counts as a difference.
        /// </summary>
        public bool AperturaPorLlamada(string numeroSerie, bool aperturaPorLlamada)
        {
            Elemento control = _Elementos.FirstOrDefault(x => x.NumeroSerie == numeroSerie && x.IdTipo == (int)enumTipoElemento.NX0346_LectorVideoPortero_v100);
            if (control == null)
                return true;
            ParametroElemento param = _Parametros.FirstOrDefault(x => x.IdElemento == control.Identificador && x.IdParametro == (int)BD.enumParametro.NX0346_ClaseControlLlamada);
            if (param == null)
                return true;
            if (param.valor == "0" && aperturaPorLlamada == false)
                return false;
            else if (param.valor != "0" && aperturaPorLlamada == true)
                return false;
            return true;
        }

        /// <summary>
        /// Only the exact text 1 marks the element as special. A missing parameter or any other
        /// value gives false.
        /// </summary>
        internal bool EsTarjeteroEspecial(int idElemento)
        {
            ParametroElemento param = _Parametros.FirstOrDefault(x => x.IdElemento == idElemento && x.IdParametro == (int)enumParametro.NX0410_DispositivoEspecial);
            if (param == null)
                return false;
            return (param.valor == "1");
        }

        /// <summary>
        /// Returns true when the keypad configuration in the model differs from teclado, and false
        /// when it matches. The element must carry a NumSerie parameter equal to NSerieTeclado, and
        /// its functionality parameter must equal the bit sum below. Only when dialing is enabled
        /// must the direct-dial prefix and abbreviated numbers 0 to 9 also match, with a null
        /// abbreviation compared as an empty string.
        /// </summary>
        internal bool ComprobarParametrosTeclado(int idElemento, string NSerieTeclado, Teclado teclado)
        {
            bool bEncontrado = false;
            // Functionality bits: PIN access adds 1, card-reader access 2 and dialing 4. PIN plus
            // dialing therefore gives 5, compared as the text 5.
            int cFuncionalidades = 0;
            if (teclado.FuncionalidadAccesosPIN == true)
                cFuncionalidades += 1;
            if (teclado.FuncionalidadAccesosTarjetero == true)
                cFuncionalidades += 2;
            if (teclado.FuncionalidadMarcacion == true)
                cFuncionalidades += 4;

            foreach (ParametroElemento param in _Parametros.Where(x => x.IdElemento == idElemento))
            {
                // A NumSerie parameter that doesn't match is not itself a difference. Only the
                // absence of any matching one is, and that is checked after the loop.
                if (param.IdParametro == (int)BD.enumParametro.NX0346_NumSerie)
                {
                    if (param.valor == NSerieTeclado)
                        bEncontrado = true;
                    continue;
                }
                else if (param.IdParametro == (int)BD.enumParametro.NX0410_Funcionalidad)
                {
                    if (param.valor != cFuncionalidades.ToString())
                        return true;
                    continue;
                }
                else if (teclado.FuncionalidadMarcacion == true)
                {
                    // Dialing parameters are checked only while teclado has dialing enabled.
                    // Otherwise stored dialing values are ignored, whatever they hold.
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_InicMarcDirecta)
                    {
                        // Unlike the abbreviated numbers, the prefix is compared without mapping
                        // null to empty, so a null prefix differs from a stored empty string.
                        if (param.valor != teclado.InicioMarcacionDirecta)
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev0)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada0 == null ? "" : teclado.MarcacionAbreviada0))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev1)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada1 == null ? "" : teclado.MarcacionAbreviada1))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev2)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada2 == null ? "" : teclado.MarcacionAbreviada2))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev3)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada3 == null ? "" : teclado.MarcacionAbreviada3))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev4)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada4 == null ? "" : teclado.MarcacionAbreviada4))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev5)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada5 == null ? "" : teclado.MarcacionAbreviada5))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev6)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada6 == null ? "" : teclado.MarcacionAbreviada6))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev7)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada7 == null ? "" : teclado.MarcacionAbreviada7))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev8)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada8 == null ? "" : teclado.MarcacionAbreviada8))
                            return true;
                        continue;
                    }
                    if (param.IdParametro == (int)BD.enumParametro.NX0410_MarcacionAbrev9)
                    {
                        if (param.valor != (teclado.MarcacionAbreviada9 == null ? "" : teclado.MarcacionAbreviada9))
                            return true;
                        continue;
                    }
                }
            }
            if (!bEncontrado)
                return true;
            return false;
        }
        /// <summary>
        /// Adds or refreshes a visitor card in the ACC card list by Identificador. A new card is
        /// stored as given; an existing one takes the new Codigo and IdPerfil. Either way the card
        /// is flagged processed, so a sweep by EliminarObjetosACCHXNoProcesados after a mark keeps
        /// it.
        /// </summary>
        public void ActulizarTarjetaVisita(TarjetaAccHX tarjetaVisita)
        {
            //Voy a actualizar la banda abriendo como si fuera la tarjeta del propietario del apartamento
            TarjetaAccHX banda = (TarjetaAccHX)_TarjetasAcc.GetByIdentificador(tarjetaVisita.Identificador);
            tarjetaVisita.Procesado = true;
            if (banda == null)
            {
                //Esta tarjeta no existe
                _TarjetasAcc.Set(tarjetaVisita);
            }
            else
            {
                banda.Codigo = tarjetaVisita.Codigo;
                banda.IdPerfil = tarjetaVisita.IdPerfil;
                banda.Procesado = true;
            }
        }
        /// <summary>
        /// Removes the card with this identifier from the ACC card list immediately, without
        /// waiting for a mark-and-sweep pass.
        /// </summary>
        public void EliminarTarjetaVisita(int idTarjeta)
        {
            TarjetaAccHX banda = (TarjetaAccHX)_TarjetasAcc.GetByIdentificador(idTarjeta);

            _TarjetasAcc.Eliminar(banda);
        }

        private struct IdPermiso
        {
            public string tarjetero;
            public string tarjeta;
        }
    }
}
