using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BD;
using Eventos;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;

namespace Servicio_Migracion
{
    /// <summary>
    /// Base of the migration services that read tables of a source (a database or an FTP file) and write persons,
    /// workers, clients, cards, groups and zones here. A run (RealizarMigracionSql) reads the source into
    /// migrador.dataset, calls ProcesaDatos, whose steps (Procesa*, Asocia*, Asigna*) call back the service's Datos*
    /// functions row by row, then Cleanup, and sets the date of the next run. What each source object became is kept
    /// in MIG_Migracion; what happens is shown in the window.
    /// </summary>
    public abstract partial class Servicio_MigracionBase : PGServicio
    {
        /// <summary>Resource types that the migrations give their tags.</summary>
        public enum TipoRecurso
        {
            TAG_Medico = (int)REC_TipoRecurso.EnumTipoSistema.TAG_Medico
        }

        /// <summary>Levels of the zones that the migrations make: each one hangs from the one before.</summary>
        public enum Zona
        {
            Edificio,
            Planta,
            Habitacion,
            Cama
        }

        protected NotificadorInterfaz _Notificador;

        protected DateTime _FechaSiguienteMigracion;

        /// <summary>Data of the run under way.</summary>
        protected MigradorBase migrador;

        /// <summary>The product's database during a run.</summary>
        protected BDDataContext _DC;

        public bool EstaEjecutandoMigracion { get; set; }

        /// <summary>Source table of the workers last processed; cards look their owners up in it.</summary>
        protected string MUsuario { get; private set; }

        // The source object that the Datos* functions are called for: its table, its ID there and its ID here.
        private string _Tabla;
        private string _IDOrigen;
        private int? _IDQualeto;
        // The zone that the next GetZona hangs from, and whether GetZona only finds zones.
        private PLA_Zona _ZonaPadre;
        private bool _SoloZonasExistentes;
        private bool _ZonaNoEncontrada;

        /// <summary>Extension of the sql tables with the migrator's data.</summary>
        public abstract string MIGRADOR { get; }

        protected abstract ConfiguracionServicioMigracionBase GetConfiguracion();

        protected abstract void ProcesaDatos();

        /// <summary>Work left to do on the source after a run.</summary>
        protected virtual void Cleanup()
        {
        }

        protected Servicio_MigracionBase()
        {
            _Notificador = new NotificadorInterfaz();
            _Notificador.Ventana = Ventana as FServicioMigracion;
        }

        protected override Type ClaseVentana => typeof(FServicioMigracion);

        public override List<Type> ClasesEventoRecepcion => new List<Type> { typeof(PGEvento_Timer10s), typeof(PGEvento_LanzarMigracion) };

        public override bool RequiereLicencia => true;

        /// <summary>Stores the default configuration when none is, and sets the first run.</summary>
        protected override void OnIniciar()
        {
            if (GetConfiguracion() == null)
            {
                Configuracion = Activator.CreateInstance(ClaseConfiguracion);
                EscribirConfiguracionBD();
            }
            _FechaSiguienteMigracion = PrimeraMigracion(GetConfiguracion(), DateTime.Now);
        }

        protected override void OnFinalizar()
        {
        }

        private static bool EsDiaria(TipoUnidadTiempoMigracion unidad)
        {
            return unidad == TipoUnidadTiempoMigracion.DIAS || unidad == TipoUnidadTiempoMigracion.Dias
                || unidad == TipoUnidadTiempoMigracion.SEMANAS || unidad == TipoUnidadTiempoMigracion.MESES;
        }

        /// <summary>
        /// Daily kinds run first at HoraMigracion today, or tomorrow when that hour has come; the others ten seconds
        /// after the start.
        /// </summary>
        public static DateTime PrimeraMigracion(ConfiguracionServicioMigracionBase configuracion, DateTime ahora)
        {
            if (!EsDiaria(configuracion.UnidadesMigracion))
                return ahora.AddSeconds(10);
            DateTime hoy = ahora.Date.AddHours(configuracion.HoraMigracion);
            return ahora.Hour < configuracion.HoraMigracion ? hoy : hoy.AddDays(1);
        }

        /// <summary>
        /// After a run ending at ahora: TiempoMigracion seconds, minutes or hours later; for the daily kinds today's
        /// date at HoraMigracion plus TiempoMigracion days, weeks or months.
        /// </summary>
        public static DateTime SiguienteMigracion(ConfiguracionServicioMigracionBase configuracion, DateTime ahora)
        {
            int tiempo = configuracion.TiempoMigracion;
            DateTime hoy = ahora.Date.AddHours(configuracion.HoraMigracion);
            switch (configuracion.UnidadesMigracion)
            {
                case TipoUnidadTiempoMigracion.segundos:
                    return ahora.AddSeconds(tiempo);
                case TipoUnidadTiempoMigracion.minutos:
                case TipoUnidadTiempoMigracion.MINUTOS:
                case TipoUnidadTiempoMigracion.Minutos:
                    return ahora.AddMinutes(tiempo);
                case TipoUnidadTiempoMigracion.HORAS:
                case TipoUnidadTiempoMigracion.Horas:
                    return ahora.AddMinutes(tiempo * 60);
                case TipoUnidadTiempoMigracion.SEMANAS:
                    return hoy.AddDays(7 * tiempo);
                case TipoUnidadTiempoMigracion.MESES:
                    return hoy.AddMonths(tiempo);
                default:
                    return hoy.AddDays(tiempo);
            }
        }

        /// <summary>Migrates from the tables of the source database that the configuration names.</summary>
        protected void RealizarMigracionSql(string origen)
        {
            RealizarMigracion(origen, () => migrador.LeeTablasSql(GetConfiguracion()));
        }

        private void RealizarMigracion(string origen, Action leerOrigen)
        {
            EstaEjecutandoMigracion = true;
            try
            {
                Migrador_EventoLog("*** Inicio del proceso de migración de " + origen + " ***");
                migrador = new MigradorBase();
                try
                {
                    leerOrigen();
                    Migrador_EventoLog("Conexión establecida con " + origen);
                }
                catch (Exception e)
                {
                    Migrador_EventoLog("!!!ERROR realizando la conexión con " + origen + ". Revise la configuración del servicio");
                    PGLog.LogError("No se ha podido leer el origen de la migración " + origen, e);
                    _FechaSiguienteMigracion = DateTime.Now.AddMinutes(10);
                    return;
                }
                try
                {
                    using (_DC = new BDDataContext())
                        ProcesaDatos();
                    Cleanup();
                    Migrador_EventoLog("*** El servicio de migración ha finalizado correctamente ***");
                }
                catch (Exception e)
                {
                    Migrador_EventoLog("!!! ERROR en el proceso de migración: " + e.Message);
                    PGLog.LogError("Error en el proceso de migración de " + origen, e);
                }
                _FechaSiguienteMigracion = SiguienteMigracion(GetConfiguracion(), DateTime.Now);
                Migrador_EventoLog("Fecha de la siguiente migración: " + _FechaSiguienteMigracion);
            }
            finally
            {
                _DC = null;
                EstaEjecutandoMigracion = false;
            }
        }

        protected void Migrador_EventoLog(string mensaje)
        {
            PGLog.LogInfo(mensaje);
            _Notificador?.InsertarMensajeLog(mensaje);
        }

        protected void dbg(string mensaje)
        {
            PGLog.LogInfoDebug(mensaje);
        }

        #region Procesa

        private IEnumerable<DataRow> Filas(string tabla)
        {
            DataTable datos = migrador.dataset.Tables.Contains(tabla) ? migrador.dataset.Tables[tabla] : null;
            return datos == null ? new DataRow[0] : datos.Rows.Cast<DataRow>();
        }

        private int? IDQualeto(string idOrigen, string tabla)
        {
            return MigradorBase.BuscarIDQualetoDesdeIDOrigen(_DC, idOrigen, tabla);
        }

        /// <summary>
        /// Calls datos for each source object of the table (once per ID), creating it when MIG_Migracion doesn't
        /// know it; gives the IDs seen.
        /// </summary>
        private List<string> Procesa(string tabla, string tablaMigracion, Func<DataRow, string> getID, Func<DataRow, bool, bool> datos, Func<DataRow, string> nombre, string tipo)
        {
            List<string> vistos = new List<string>();
            foreach (DataRow row in Filas(tabla))
            {
                string id = getID(row);
                if (string.IsNullOrEmpty(id) || vistos.Contains(id))
                    continue;
                vistos.Add(id);
                _Tabla = tablaMigracion;
                _IDOrigen = id;
                _IDQualeto = IDQualeto(id, tablaMigracion);
                bool crea = _IDQualeto == null;
                try
                {
                    if (datos(row, crea))
                    {
                        _DC.SubmitChanges();
                        Migrador_EventoLog((crea ? "Creado " : "Actualizado ") + tipo + ": " + nombre(row));
                    }
                }
                catch (Exception e)
                {
                    Migrador_EventoLog("!!! ERROR migrando " + tipo + " " + id + ": " + e.Message);
                    PGLog.LogError("Error migrando " + tipo + " " + id, e);
                    System.Data.Linq.ChangeSet cambios = _DC.GetChangeSet();
                    foreach (object nuevo in cambios.Inserts)
                        _DC.GetTable(nuevo.GetType()).DeleteOnSubmit(nuevo);
                    _DC.Refresh(System.Data.Linq.RefreshMode.OverwriteCurrentValues, cambios.Updates);
                }
            }
            return vistos;
        }

        /// <summary>Deactivates the persons migrated from the table that it no longer holds.</summary>
        private void DesactivaAusentes(string tabla, List<string> vistos, string tipo)
        {
            List<int> ausentes = _DC.MIG_Migracions.Where(m => m.Tabla == tabla).ToList()
                .Where(m => !vistos.Contains(m.Objeto)).Select(m => m.IDQualeto).ToList();
            foreach (PAC_Persona persona in _DC.PAC_Personas.Where(p => ausentes.Contains(p.ID) && (p.Activo == null || p.Activo == true)))
            {
                persona.Activo = false;
                Migrador_EventoLog("Baja de " + tipo + ": " + persona.NombreCompleto);
            }
            _DC.SubmitChanges();
        }

        protected void ProcesaUsuarios(string tabla, Func<DataRow, string> getID, Func<DataRow, bool, bool> datos, Func<DataRow, string> nombre)
        {
            MUsuario = tabla;
            DesactivaAusentes(tabla, Procesa(tabla, tabla, getID, datos, nombre, "trabajador"), "trabajador");
        }

        /// <summary>As ProcesaUsuarios, but no worker is taken off.</summary>
        protected void ProcesaUsuariosSinBorrar(string tabla, Func<DataRow, string> getID, Func<DataRow, bool, bool> datos, Func<DataRow, string> nombre, Func<DataRow, DateTime?> fechaBaja)
        {
            MUsuario = tabla;
            Procesa(tabla, tabla, getID, datos, nombre, "trabajador");
        }

        protected void ProcesaClientes(string tabla, Func<DataRow, string> getID, Func<DataRow, bool, bool> datos, Func<DataRow, string> nombre)
        {
            DesactivaAusentes(tabla, Procesa(tabla, tabla, getID, datos, nombre, "cliente"), "cliente");
        }

        protected void ProcesaTarjetas(string tabla, Func<DataRow, string> getID, Func<DataRow, bool, bool> datos, Func<DataRow, string> nombre)
        {
            Procesa(tabla, tabla + "_Recurso", getID, datos, nombre, "tarjeta");
        }

        protected void ProcesaTags(string tabla, Func<DataRow, string> getID, Func<DataRow, bool, bool> datos, Func<DataRow, string> nombre)
        {
            Procesa(tabla, tabla + "_Recurso", getID, datos, nombre, "tag");
        }

        protected void ProcesaGruposTrabajadores(string tabla, Func<DataRow, string> getID, Func<DataRow, bool, bool> datos, Func<DataRow, string> nombre)
        {
            Procesa(tabla, tabla + "_Grupo", getID, datos, nombre, "grupo");
        }

        /// <summary>Joins each worker of the table to the migrated group of its row.</summary>
        protected void AsociaGruposATrabajadores(string tabla, Func<DataRow, string> getIDGrupo, Func<DataRow, string> getID, Func<DataRow, string> nombre)
        {
            foreach (DataRow row in Filas(tabla))
            {
                string idGrupo = getIDGrupo(row);
                AsociaGrupo(row, idGrupo == null ? null : IDQualeto(idGrupo, tabla + "_Grupo"), tabla, getID, nombre);
            }
        }

        /// <summary>Joins each worker of the table to the group here that its row names, unless it has left.</summary>
        protected void AsociaGruposATrabajadoresDesdeTabla(string tabla, Func<DataRow, string> getIDGrupo, Func<DataRow, string> getID, Func<DataRow, string> nombre, Func<DataRow, DateTime?> fechaBaja)
        {
            foreach (DataRow row in Filas(tabla))
            {
                DateTime? baja = fechaBaja?.Invoke(row);
                if (baja.HasValue && baja.Value <= DateTime.Now)
                    continue;
                int idGrupo;
                AsociaGrupo(row, int.TryParse(getIDGrupo(row), out idGrupo) ? idGrupo : (int?)null, tabla, getID, nombre);
            }
        }

        private void AsociaGrupo(DataRow row, int? idGrupo, string tabla, Func<DataRow, string> getID, Func<DataRow, string> nombre)
        {
            int? idTrabajador = IDQualeto(getID(row), tabla);
            TRA_GrupoTrabajador grupo = idGrupo == null ? null : _DC.TRA_GrupoTrabajadors.FirstOrDefault(g => g.ID == idGrupo);
            TRA_Trabajador trabajador = idTrabajador == null ? null : _DC.TRA_Trabajadors.FirstOrDefault(t => t.IDPersona == idTrabajador);
            if (grupo == null || trabajador == null)
                return;
            if (trabajador.PGT_Usuario == null)
            {
                trabajador.PGT_Usuario = new PGT_Usuario();
                _DC.PGT_Usuarios.InsertOnSubmit(trabajador.PGT_Usuario);
                _DC.SubmitChanges();
            }
            if (trabajador.PGT_Usuario.PGT_Usuario_Perfils.Any(p => p.IDPerfil == grupo.ID))
                return;
            _DC.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = trabajador.PGT_Usuario.ID, IDPerfil = grupo.ID });
            _DC.SubmitChanges();
            Migrador_EventoLog("Trabajador " + nombre(row) + " en el grupo " + grupo.Nombre);
        }

        /// <summary>Takes off the workers of the table whose leaving date has come.</summary>
        protected void ProcesaBajasUsuarios(string tabla, Func<DataRow, string> getID, Func<DataRow, DateTime?> fechaBaja, Func<DataRow, string> nombre)
        {
            foreach (DataRow row in Filas(tabla))
            {
                DateTime? baja = fechaBaja(row);
                PAC_Persona persona = PersonaMigrada(getID(row), tabla);
                if (persona == null || !baja.HasValue || baja.Value > DateTime.Now || persona.Activo == false)
                    continue;
                persona.Activo = false;
                _DC.SubmitChanges();
                Migrador_EventoLog("Baja de trabajador: " + nombre(row));
            }
        }

        /// <summary>A client is active from its admission (alta) until its discharge (baja).</summary>
        protected void ProcesaAltasYBajasClientes(string tabla, Func<DataRow, string> getID, Func<DataRow, DateTime?> fechaAlta, Func<DataRow, DateTime?> fechaBaja, Func<DataRow, string> nombre)
        {
            DateTime ahora = DateTime.Now;
            foreach (DataRow row in Filas(tabla))
            {
                PAC_Persona persona = PersonaMigrada(getID(row), tabla);
                if (persona == null)
                    continue;
                DateTime? alta = fechaAlta(row);
                DateTime? baja = fechaBaja(row);
                bool activo = (!alta.HasValue || alta.Value <= ahora) && (!baja.HasValue || baja.Value > ahora);
                if (persona.Activo == activo)
                    continue;
                persona.Activo = activo;
                _DC.SubmitChanges();
                Migrador_EventoLog((activo ? "Alta de cliente: " : "Baja de cliente: ") + nombre(row));
            }
        }

        private PAC_Persona PersonaMigrada(string idOrigen, string tabla)
        {
            int? id = idOrigen == null ? null : IDQualeto(idOrigen, tabla);
            return id == null ? null : _DC.PAC_Personas.FirstOrDefault(p => p.ID == id);
        }

        #endregion

        #region Plazas

        /// <summary>
        /// Zone named nombre of the level tipo under the zone of the row's level before (the centre for the first),
        /// made when missing (unless only existing zones are wanted). A bed is a place (PLA_Plaza). An empty name gives the zone
        /// before.
        /// </summary>
        protected PLA_Zona GetZona(DataRow row, string nombre, Zona tipo)
        {
            if (_ZonaNoEncontrada || string.IsNullOrEmpty(nombre))
                return _ZonaPadre;
            int? idPadre = _ZonaPadre?.ID ?? 1;
            PLA_Zona zona = _DC.PLA_Zonas.FirstOrDefault(z => z.IDPadre == idPadre && z.Nombre == nombre);
            if (zona == null && !_SoloZonasExistentes)
            {
                zona = new PLA_Zona { Nombre = nombre, IDPadre = idPadre };
                if (tipo == Zona.Cama)
                {
                    PLA_Plaza plaza = new PLA_Plaza { Nombre = nombre };
                    _DC.PLA_Plazas.InsertOnSubmit(plaza);
                    _DC.SubmitChanges();
                    zona.IDPlaza = plaza.ID;
                }
                _DC.PLA_Zonas.InsertOnSubmit(zona);
                _DC.SubmitChanges();
                Migrador_EventoLog("Creada zona: " + nombre);
            }
            _ZonaNoEncontrada = zona == null;
            return _ZonaPadre = zona;
        }

        /// <summary>
        /// Gives each client of the table (by getID) the bed of its row from fechaAlta (now when none), and frees it
        /// at fechaBaja once that has come. A client keeps one bed: a new one ends the one before.
        /// </summary>
        protected void AsignaPlazas(string tabla, Func<DataRow, PLA_Zona> getEdificio, Func<DataRow, PLA_Zona> getPlanta, Func<DataRow, PLA_Zona> getHabitacion, Func<DataRow, PLA_Zona> getCama, Func<DataRow, DateTime?> fechaAlta, Func<DataRow, DateTime?> fechaBaja, Func<DataRow, string> getID)
        {
            _SoloZonasExistentes = false;
            AsignaPlazas(tabla, getEdificio, getPlanta, getHabitacion, getCama, fechaAlta, fechaBaja, row => PersonaMigrada(getID(row), tabla));
        }

        /// <summary>As AsignaPlazas within the zones already here, the client found by its document.</summary>
        protected void AsignaPlazasYaExistentes(string tabla, Func<DataRow, PLA_Zona> getEdificio, Func<DataRow, PLA_Zona> getPlanta, Func<DataRow, PLA_Zona> getHabitacion, Func<DataRow, PLA_Zona> getCama, Func<DataRow, DateTime?> fechaAlta, Func<DataRow, DateTime?> fechaBaja, Func<DataRow, string> getDocumento)
        {
            _SoloZonasExistentes = true;
            try
            {
                AsignaPlazas(tabla, getEdificio, getPlanta, getHabitacion, getCama, fechaAlta, fechaBaja, row =>
                {
                    string documento = getDocumento(row);
                    return string.IsNullOrEmpty(documento) ? null : _DC.PAC_Personas.FirstOrDefault(p => p.Documento == documento && _DC.CLI_Clientes.Any(c => c.IDPersona == p.ID));
                });
            }
            finally
            {
                _SoloZonasExistentes = false;
            }
        }

        private void AsignaPlazas(string tabla, Func<DataRow, PLA_Zona> getEdificio, Func<DataRow, PLA_Zona> getPlanta, Func<DataRow, PLA_Zona> getHabitacion, Func<DataRow, PLA_Zona> getCama, Func<DataRow, DateTime?> fechaAlta, Func<DataRow, DateTime?> fechaBaja, Func<DataRow, PAC_Persona> getCliente)
        {
            DateTime ahora = DateTime.Now;
            foreach (DataRow row in Filas(tabla))
            {
                PAC_Persona cliente = getCliente(row);
                if (cliente == null)
                    continue;
                _ZonaPadre = null;
                _ZonaNoEncontrada = false;
                getEdificio?.Invoke(row);
                getPlanta?.Invoke(row);
                getHabitacion?.Invoke(row);
                PLA_Zona cama = getCama(row);
                if (_ZonaNoEncontrada || cama?.IDPlaza == null)
                    continue;
                DateTime? alta = fechaAlta?.Invoke(row);
                DateTime? baja = fechaBaja?.Invoke(row);
                List<PLA_AsignacionPlaza> abiertas = _DC.PLA_AsignacionPlazas.Where(a => a.IDCliente == cliente.ID && a.FechaFin == null).ToList();
                if (baja.HasValue && baja.Value <= ahora)
                {
                    foreach (PLA_AsignacionPlaza a in abiertas.Where(a => a.IDPlaza == cama.IDPlaza))
                    {
                        a.FechaFin = baja;
                        Migrador_EventoLog("Liberada la plaza " + cama.Nombre + " de " + cliente.NombreCompleto);
                    }
                }
                else if (!abiertas.Any(a => a.IDPlaza == cama.IDPlaza))
                {
                    foreach (PLA_AsignacionPlaza a in abiertas)
                        a.FechaFin = ahora;
                    _DC.PLA_AsignacionPlazas.InsertOnSubmit(new PLA_AsignacionPlaza { IDCliente = cliente.ID, IDPlaza = cama.IDPlaza.Value, FechaInicio = alta ?? ahora });
                    Migrador_EventoLog("Asignada la plaza " + cama.Nombre + " a " + cliente.NombreCompleto);
                }
                _DC.SubmitChanges();
            }
        }

        #endregion

        #region Datos

        private static string Une(params string[] partes)
        {
            return string.Join(" ", partes.Where(p => !string.IsNullOrEmpty(p)).Select(p => p.Trim()));
        }

        /// <summary>The person of the source object under way: a new one to create, else the one migrated before.</summary>
        private PAC_Persona Persona(bool crea, string nombre, string apellido1, string apellido2, string documento, DateTime? fechaNacimiento)
        {
            PAC_Persona persona = crea ? new PAC_Persona() : _DC.PAC_Personas.FirstOrDefault(p => p.ID == _IDQualeto);
            if (persona == null)
                return null;
            persona.Nombre = nombre;
            persona.Apellido1 = apellido1;
            persona.Apellido2 = apellido2;
            persona.NombreCompleto = Une(nombre, apellido1, apellido2);
            persona.Documento = documento;
            persona.FechaNacimiento = fechaNacimiento ?? persona.FechaNacimiento;
            persona.Activo = true;
            if (crea)
            {
                _DC.PAC_Personas.InsertOnSubmit(persona);
                _DC.SubmitChanges();
                Registra(persona.ID);
            }
            return persona;
        }

        /// <summary>Keeps in MIG_Migracion what the source object under way became.</summary>
        private void Registra(int idQualeto)
        {
            _DC.MIG_Migracions.InsertOnSubmit(new MIG_Migracion { Tabla = _Tabla, Objeto = _IDOrigen, IDQualeto = idQualeto, Migrado = true });
            _IDQualeto = idQualeto;
        }

        protected bool DatosUsuario(string id, string nombre, string documento, bool crea)
        {
            return DatosUsuario(id, nombre, null, null, documento, crea);
        }

        /// <summary>The worker of the source object under way (id), made when crea.</summary>
        protected bool DatosUsuario(string id, string nombre, string apellido1, string apellido2, string documento, bool crea)
        {
            PAC_Persona persona = Persona(crea, nombre, apellido1, apellido2, documento, null);
            if (persona == null)
                return false;
            TRA_Trabajador trabajador = _DC.TRA_Trabajadors.FirstOrDefault(t => t.IDPersona == persona.ID);
            if (trabajador == null)
                _DC.TRA_Trabajadors.InsertOnSubmit(trabajador = new TRA_Trabajador { IDPersona = persona.ID });
            trabajador.NombreCompleto = persona.NombreCompleto;
            return true;
        }

        protected bool DatosCliente(string nombre, string documento, DateTime fechaNacimiento, bool crea)
        {
            return DatosCliente(_IDOrigen, nombre, null, null, documento, fechaNacimiento, crea);
        }

        /// <summary>The client of the source object under way (id), made when crea.</summary>
        protected bool DatosCliente(string id, string nombre, string apellido1, string apellido2, string documento, DateTime? fechaNacimiento, bool crea)
        {
            PAC_Persona persona = Persona(crea, nombre, apellido1, apellido2, documento, fechaNacimiento);
            if (persona == null)
                return false;
            if (!_DC.CLI_Clientes.Any(c => c.IDPersona == persona.ID))
                _DC.CLI_Clientes.InsertOnSubmit(new CLI_Cliente { IDPersona = persona.ID });
            return true;
        }

        /// <summary>The resource (card, tag) of code tag and type tipo, belonging to the person idPersona.</summary>
        protected bool DatosRecurso(REC_TipoRecurso.EnumTipoSistema tipo, int? idPersona, string tag, bool crea)
        {
            if (string.IsNullOrEmpty(tag))
                return false;
            REC_Recurso recurso = crea ? new REC_Recurso() : _DC.REC_Recursos.FirstOrDefault(r => r.ID == _IDQualeto);
            if (recurso == null)
                return false;
            recurso.Nombre = tag;
            recurso.NSerie = tag;
            recurso.IDTipoRecurso = (int)tipo;
            recurso.IDPersona = idPersona;
            if (crea)
            {
                _DC.REC_Recursos.InsertOnSubmit(recurso);
                _DC.SubmitChanges();
                Registra(recurso.ID);
            }
            return true;
        }

        /// <summary>The group of workers of the source object under way.</summary>
        protected bool DatosGrupo(string id, string nombre, bool crea)
        {
            TRA_GrupoTrabajador grupo = crea ? new TRA_GrupoTrabajador() : _DC.TRA_GrupoTrabajadors.FirstOrDefault(g => g.ID == _IDQualeto);
            if (grupo == null)
                return false;
            grupo.Nombre = nombre;
            if (crea)
            {
                grupo.ID = (_DC.TRA_GrupoTrabajadors.Max(g => (int?)g.ID) ?? 0) + 1;
                _DC.TRA_GrupoTrabajadors.InsertOnSubmit(grupo);
                _DC.SubmitChanges();
                Registra(grupo.ID);
            }
            return true;
        }

        #endregion
    }
}
