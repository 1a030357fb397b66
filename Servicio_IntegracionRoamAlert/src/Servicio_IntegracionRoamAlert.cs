/*
 * Part of a service class that places tags and receivers on floor plans; this portion gives the
 * service's identity, the event types it accepts and its configuration type, plus helpers used
 * when locating things. Two static helpers read the database context passed in: one finds a
 * receiver zone's centre point and size on a plan, the other climbs the zone hierarchy to the
 * containing plan. The companion check reads the shared dictionaries _PosicionesTag and
 * _Acompañantes and needs them filled with current zone presence data. Zone profiles are built by
 * overlaying an individual profile on a global one, and a relay test looks at bits of the receiver
 * ID.
 */
using BD;
using Eventos;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PAComun.Properties;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Eventos;
using Servicio_IntegracionRoamAlert.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Servicio_IntegracionRoamAlert
{
    public partial class Servicio_IntegracionRoamAlert : PGServicio, INotificacion
    {
        private Thread _ThreadEventosUrgentes;
        private FServicioRoamAlert _Ventana;
        private const int TIEMPO_ENTRE_ALARMAS_DEFECTO = 70;
        private BDDataContext dcIncidencia;
        /// <summary>
        /// These four properties hand out the service's own collections, not copies, so whatever a
        /// caller changes in them changes the service's state.
        /// </summary>
        internal List<Receiver> Receivers { get { return _Receivers; } }
        internal List<BusRoamAlert> Buses { get { return _Buses; } }
        internal Dictionary<int, Planta> Plantas { get { return _TamanoPlanosPlanta; } }
        internal Dictionary<UInt32, PosicionTag> PosicionesTag { get { return _PosicionesTag; } }

        #region PGServicio
        public override int IDServicio { get { return 11; } }
        public override string Nombre { get { return global::Servicio_IntegracionRoamAlert.Properties.Resources.Servicio_IntegracionRoamAlert_ServicioLocalizacionRoamAlert; } }
        public override string Descripcion { get { return global::Servicio_IntegracionRoamAlert.Properties.Resources.Servicio_IntegracionRoamAlert_LocalizacionDeUsuariosMedianteBusDeDispositivo_Etc; } }
        public override System.Drawing.Image Imagen { get { return PAComun.Properties.Resources.Servicio_RoamAlert; } }

        public override List<Type> ClasesEventoRecepcion
        {
            // A new list is built on every read; it holds the 1 s and 10 s timer events, tag,
            // battery, position, restart and UHF tag events this service receives.
            get { return new List<Type>() { typeof(PGEvento_Timer1s), typeof(PGEvento_Timer10s), typeof(PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado), typeof(EventoBateriaBaja),typeof(EventoTagEnCampo),typeof(NotificarPosicionRecurso),  typeof(Eventos.EventoReiniciarSistemaLocalizacion),typeof(PAComun.ServicioIntegracionAntenasFEIG.TagUHFEnCampoEventArgs) }; }
        }
        public override Boolean RequiereLicencia { get { return true; } }
        protected override Type ClaseVentana { get { return typeof(FServicioRoamAlert); } }
        protected override Type ClaseConfiguracion { get { return typeof(PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert); } }

        /// <summary>
        /// The as cast gives null when Configuracion is not a ConfiguracionServicioRoamAlert, so
        /// callers must expect null.
        /// </summary>
        private PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert _MiConfiguracion { get { return Configuracion as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert; } }
        #endregion



        #region Metodos Roamalert
        public static Boolean EsReceiver(int idTipoRecurso)
        {
            // Only these two resource type IDs count as receivers; any other value returns false.
            return ((idTipoRecurso == -103) || (idTipoRecurso == -83));

        }

        static private Point DarPuntoDeZonaReceiver(BDDataContext dc, REC_Recurso receiver, out Size tamano)
        {
            try
            {

                // When a zone has several plan entries, the one with the highest Posicion wins; if
                // there is none, zonaPlano is null and the next line throws into the catch below.
                VPLA_PosicionZonaEnPlano zonaPlano = dc.VPLA_PosicionZonaEnPlanos.OrderByDescending(x => x.Posicion).FirstOrDefault(w => w.ID == receiver.IDZona);
                tamano = new Size((int)zonaPlano.Width, (int)zonaPlano.Height);
                // The point is the centre of the zone's rectangle, e.g. X=100, Y=40, Width=50,
                // Height=20 gives (125, 50).
                Point result = new Point((int)(zonaPlano.X + (zonaPlano.Width / 2)), (int)(zonaPlano.Y + (zonaPlano.Height / 2)));


                if (result.X < 0 || result.Y < 0)
                {
                    // The exception is caught by this method's own catch, so a negative centre is
                    // reported like any failure.
                    throw new Exception("La posición obtenida está fuera del plano");
                }
                return result;

            }
            catch (Exception)
            {
                // On any failure the caller gets point (0,0) and size 0x0, so a failure looks the
                // same as a zone at the plan's origin with no size.
                tamano = new Size(0, 0);
                return new Point(0, 0);
            }

        }

        static private int DarZonaPlanta(BDDataContext dc, int zona)
        {
            //Como un receptor puede estar posicionado en una zona que este dentro de otras, tenemos que localizar a que planta pertenece
            PLA_Zona zonaActual = dc.PLA_Zonas.FirstOrDefault(x => x.ID == zona);
            // Climbs parent zones until a zone marked as a plan is reached, or a root with no
            // parent, whose ID is then returned even if it is not a plan. If the starting zone is
            // not found, zonaActual is null and this line throws.
            while (zonaActual.IDPadre != null && zonaActual.EsPlano == false)
            {
                zonaActual = zonaActual.IDPadrePLA_Zona;
            }
            return zonaActual.ID;
        }
        #endregion

        #region tags acompañados
        /// <summary>
        /// Indica si el tag puede ser Acompañado por otro.
        /// </summary>
        private bool PuedeEstarAcompañado(UInt32 tagID)
        {
            return _Acompañantes.ContainsKey(tagID);
        }
        /// <summary>
        /// A tag counts as accompanied in idZona only if it has companions, is itself present in
        /// that zone, and either entered within the last 3 seconds or at least one companion is
        /// also in that zone.
        /// </summary>
        private bool EstaAcompañado(UInt32 tagID, int idZona)
        {
            //comprobando si es un Tag acompañado.
            if (!PuedeEstarAcompañado(tagID))
            {
                return false;
            }

            if (!_PosicionesTag.ContainsKey(tagID))
            {
                return false;
            }
            //buscando su zona en la lista de zonaspresencia
            var zonapresencia = _PosicionesTag[tagID].ListaZonas.FirstOrDefault(x => x.IDZona == idZona);
            if (zonapresencia == null)
            {
                return false;
            }


            //obtiene sus acompañantes
            var acompañantes = _Acompañantes[tagID];

            if (acompañantes == null || acompañantes.Count == 0)
            {
                return false;
            }

            // A missing entry time or an entry less than 3 seconds old is treated as accompanied,
            // giving companions time to be detected before the tag is judged alone.
            if (!zonapresencia.FechaEntrada.HasValue || (DateTime.Now - zonapresencia.FechaEntrada.Value).TotalSeconds < 3)
            {
                return true;
            }
            //Si al, menos en uno de los acompañantes le ha dado presencia en la misma zona devuelve que está acompañado
            foreach (uint id in acompañantes)
            {
                if (_PosicionesTag.ContainsKey(id))
                {
                    var data = _PosicionesTag[id];
                    // Companions marked as outside are skipped even if they still list the zone.
                    if (!data.EstaFuera)
                    {
                        var acompañante = data.ListaZonas.FirstOrDefault(x => x.IDZona == idZona);
                        if (acompañante != null)
                        {
                            if (acompañante.FechaEntrada.HasValue)
                            {
                                //Si el dato tiene fecha de entrada en la misma zona, damos por hecho que está acompañado, solo hace falta que uno de la lista de acompañados de valor
                                return true;
                            }
                        }
                    }
                }
            }
            return false;


        }
        #endregion

        #region zonasPerfil
        /// <summary>
        /// Global entries are copied into new ZonaPerfil objects, so applying the individual
        /// profile never alters the lists held in perfilesZonas.
        /// </summary>
        private static List<ZonaPerfil> DarZonasPerfiles(int? idPerfilGlobal, int? idPerfilIndividual, Dictionary<int, List<ZonaPerfil>> perfilesZonas)
        {
            List<ZonaPerfil> resultado = new List<ZonaPerfil>();
            //Primero tenemos que coger los valores del perfil global
            if (idPerfilGlobal.HasValue && perfilesZonas.ContainsKey(idPerfilGlobal.Value))
            {
                foreach (var zona in perfilesZonas[idPerfilGlobal.Value])
                {
                    var perfilZona = new ZonaPerfil();
                    perfilZona.Aplica = zona.Aplica;
                    perfilZona.IDZona = zona.IDZona;
                    perfilZona.EsPermitida = zona.EsPermitida;
                    perfilZona.TiempoMax = zona.TiempoMax;
                    resultado.Add(perfilZona);
                }
            }

            //Segundo sobreescribimos con el perfil individual todo el perfil
            if (idPerfilIndividual.HasValue && perfilesZonas.ContainsKey(idPerfilIndividual.Value))
            {
                foreach (var zona in perfilesZonas[idPerfilIndividual.Value])
                {
                    // Matching is by IDZona; if the global profile lists a zone twice, only the
                    // first copy is overwritten.
                    var perfilZona = resultado.FirstOrDefault(x => x.IDZona == zona.IDZona);
                    if (perfilZona != null)
                    {
                        perfilZona.Aplica = zona.Aplica;
                        perfilZona.EsPermitida = zona.EsPermitida;
                        perfilZona.TiempoMax = zona.TiempoMax;
                    }
                    else
                    {
                        //esta la añadimos
                        var newPerfilZona = new ZonaPerfil();
                        newPerfilZona.Aplica = zona.Aplica;
                        newPerfilZona.IDZona = zona.IDZona;
                        newPerfilZona.EsPermitida = zona.EsPermitida;
                        newPerfilZona.TiempoMax = zona.TiempoMax;
                        resultado.Add(newPerfilZona);
                    }
                }
            }
            // Only zones with Aplica set are kept, so an individual entry with Aplica false
            // removes a zone the global profile applied, e.g. global zone 5 Aplica true and
            // individual zone 5 Aplica false leaves zone 5 out.
            return resultado.Where(x => x.Aplica).ToList();

        }
        #endregion

        private static bool TieneRele(Receiver receiver)
        {//busco si Rele es vigilante de entrada/salida
            // The mask keeps bits 20 to 23 of the ID; e.g. 0x123456 masks to 0x100000 and returns
            // true, while 0x234567 masks to 0x200000 and returns false.
            if ((receiver.ID & 0xF00000u) == 0x100000u ||
                (receiver.ID & 0xF00000u) == 0x300000u)
            {
                return true;
            }
            return false;
        }
    }
}
