/*
 * Keeps the live consoles in a dictionary keyed by resource ID and reconciles it with the
 * database. Refresh and RefreshAll load consoles through IConsolasPersistence and hand each to
 * Poner, which keeps, replaces, adds or removes the in-memory console. Replacing or removing
 * closes the old link and its grid row; adding creates the row and starts the new link. Lookups
 * run on a snapshot list taken under the lock. Separately, it records when each console was last
 * refreshed periodically and reports which ones are due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.DTO;
using Servicio_IntegracionNX1071.Consolas.Aplicacion.Enum;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Consolas.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Consolas.Infraestructura
{
    /// <summary>
    /// The consoles in memory: refreshing connects new ones (IniciarComunicacion), closes gone or changed ones and
    /// keeps the window's grid (LogConsolas) in step; remembers when each was last fully refreshed.
    /// </summary>
    public class ConsolasRepository : IConsolasRepository, IActualizacionPeriodicaConsolas
    {
        private readonly InterfacesServicio _Repo;
        private readonly IConsolasPersistence _Persistencia;
        private readonly InfoComunicacionDTO _InfoComunicacion;
        /// <summary>
        /// Guarded by locking on itself; Poner holds the lock only around each single read or
        /// write, not across the whole update.
        /// </summary>
        private readonly Dictionary<int, Consola> _Consolas = new Dictionary<int, Consola>();
        /// <summary>
        /// Only consoles stamped through ActualizarFechaUltimaActualizacionPeriodica have an entry
        /// here.
        /// </summary>
        private readonly Dictionary<int, DateTime> _UltimaActualizacion = new Dictionary<int, DateTime>();
        /// <summary>
        /// Zero or less turns the periodic refresh off.
        /// </summary>
        private int _MinutosEntreActualizaciones;

        public ConsolasRepository(InterfacesServicio repo, IConsolasPersistence persistencia, InfoComunicacionDTO infoComunicacion)
        {
            _Repo = repo;
            _Persistencia = persistencia;
            _InfoComunicacion = infoComunicacion;
        }

        public List<Consola> GetAll() { lock (_Consolas) return _Consolas.Values.ToList(); }

        public Consola Get(int idConsola)
        {
            lock (_Consolas)
                if (_Consolas.TryGetValue(idConsola, out Consola c)) return c;
            throw new ExceptionConsolaNotFound(idConsola.ToString());
        }

        public Consola GetByIPAdress(string ipAddress)
        {
            // The IP is compared exactly; if two consoles share an address, the first one in the
            // snapshot is returned.
            return GetAll().FirstOrDefault(x => x.DireccionIP == ipAddress) ?? throw new ExceptionConsolaNotFound(ipAddress);
        }

        public Consola GetByMACAdress(string macAddress)
        {
            string mac = Tools.ExtensionTools.NormalizarDireccionMAC(macAddress);
            // Both sides go through the same normalisation, so differently written forms of one
            // MAC can match.
            return GetAll().FirstOrDefault(x => Tools.ExtensionTools.NormalizarDireccionMAC(x.DireccionMAC) == mac) ?? throw new ExceptionConsolaNotFound(macAddress);
        }

        public Dictionary<int, string> GetConsolesIdIPAddress() { return GetAll().ToDictionary(x => x.IDRecurso, x => x.DireccionIP); }

        public UseCaseResult Refresh(int idConsola)
        {
            Consola nueva = null;
            // A console that no longer exists or has a disallowed type becomes null, which Poner
            // treats as a deletion.
            try { nueva = _Persistencia.Get(idConsola); } catch (ExceptionConsolaNotFound) { }
            return Poner(idConsola, nueva);
        }

        public void RefreshAll()
        {
            var nuevas = _Persistencia.GetAll();
            // Consoles missing from the database are removed first, and ToList freezes the ID list
            // before Poner changes the dictionary. A console whose configuration failed to read is
            // absent from nuevas, so it is removed too.
            foreach (int id in GetAll().Select(x => x.IDRecurso).Where(id => !nuevas.Any(n => n.IDRecurso == id)).ToList())
                Poner(id, null);
            foreach (Consola c in nuevas) Poner(c.IDRecurso, c);
        }

        /// <summary>Sets the console of that ID (null: none); one whose configuration changed is reconnected.</summary>
        private UseCaseResult Poner(int id, Consola nueva)
        {
            Consola vieja;
            lock (_Consolas) _Consolas.TryGetValue(id, out vieja);
            // If the name, zone and XML-serialised configuration are all unchanged, the existing
            // console and its running link are kept, and the freshly loaded object is discarded.
            if (vieja != null && nueva != null && vieja.Nombre == nueva.Nombre && vieja.Zona == nueva.Zona &&
                PGNucleo.PGObjetoSerializableXML.Serializar(vieja.Configuracion) == PGNucleo.PGObjetoSerializableXML.Serializar(nueva.Configuracion))
                return new UseCaseResult((int)UseCaseConsolasResult.CONSOLE_INFO_UDPATED);
            if (vieja != null)
            {
                // The old console is closed and removed before a new one is added, even when only
                // the name or zone changed.
                vieja.CerrarConexion();
                lock (_Consolas) _Consolas.Remove(id);
                _Repo.LogConsolas.EliminarConsola(id);
            }
            if (nueva == null) return new UseCaseResult((int)UseCaseConsolasResult.CONSOLE_DELETED);
            lock (_Consolas) _Consolas[id] = nueva;
            _Repo.LogConsolas.NuevaConsola(nueva);
            nueva.IniciarComunicacion(_Repo, _InfoComunicacion);
            _Repo.LogConsolas.ActualizarInfoConsola(nueva);
            // With no previous console the result is CONSOLE_CREATED; with a previous one that
            // differed it is CONSOLE_CONFIG_UPDATED.
            return new UseCaseResult((int)(vieja == null ? UseCaseConsolasResult.CONSOLE_CREATED : UseCaseConsolasResult.CONSOLE_CONFIG_UPDATED));
        }

        public void SetTiempoActualizacionPeriodica(int minutosEntreActualizacionesPeriodicas) { _MinutosEntreActualizaciones = minutosEntreActualizacionesPeriodicas; }

        public List<int> ConsolasPendientesDeActualizacionPeriodica()
        {
            // With 10 minutes between refreshes, a console stamped 12 minutes ago is returned and
            // one stamped 5 minutes ago is not; a console that was never stamped is never
            // returned.
            if (_MinutosEntreActualizaciones <= 0) return new List<int>();
            // GetAll takes the _Consolas lock while _UltimaActualizacion is held, so this lock
            // order must be kept wherever both locks are taken.
            lock (_UltimaActualizacion)
                return GetAll().Select(x => x.IDRecurso)
                    .Where(id => _UltimaActualizacion.TryGetValue(id, out DateTime f) && DateTime.Now - f >= TimeSpan.FromMinutes(_MinutosEntreActualizaciones)).ToList();
        }

        public void ActualizarFechaUltimaActualizacionPeriodica(int idConsola) { lock (_UltimaActualizacion) _UltimaActualizacion[idConsola] = DateTime.Now; }
    }
}
