using BD;
using Newtonsoft.Json;
using PAComun.SistemaAvisos;
using Servicio_Migracion.Clases.ServicioMigracion;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable;
using Servicio_MigracionMIRERIX.Properties;
using SyteRen.Models;
using SyteRen.Services;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Servicio_MigracionMIRERIX.Migradores
{
	/// <summary>
	/// Migrates rooms and beds read from MIRERIX into zones of the destination database: each room
	/// becomes a zone and each bed a child zone that carries a place.
	/// </summary>
	public class MigradorZonasMirerix : MigradorObjetosMigrables
	{
		/// <summary>
		/// Cliente para la reserva de plazas en MIRERIX
		/// </summary>
		private MirerixClient ClienteMirerix { get; set; }

		/// <summary>
		/// Contiene la configuración del proceso de migración
		/// </summary>
		public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicioMirerix { get; set; }

		/// <summary>
		/// Id del centro
		/// </summary>
		public int CenterId { get; set; }

		/// <summary>
		/// indica si es migracion de clientes
		/// </summary>
		protected override bool EsMigradorClientes { get { return false; } }

		/// <summary>
		/// indica si es migracion de trabajadores
		/// </summary>
		protected override bool EsMigradorTrabajadores { get { return false; } }

		/// <summary>
		/// indica si es migracion de planes
		/// </summary>
		protected override bool EsMigradorPlanes { get { return false; } }

		public bool EsConsultaAislada { get; set; }

		/// <summary>
		/// The MIRERIX client is created and logged in only when a configuration is given and no
		/// client was passed in; without a configuration, CenterId stays 0 and ClienteMirerix stays
		/// whatever was passed.
		/// </summary>
		public MigradorZonasMirerix(bool consultaAislada = false, ConfiguracionServicioMigracion configuracion = null, MirerixClient mirerixClient = null)
		{
			EsConsultaAislada = consultaAislada;
			ClienteMirerix = mirerixClient;
			if (configuracion != null)
			{
				ConfiguracionServicioMirerix = configuracion as ConfiguracionServicio_MigracionMIRERIX;
				Configuracion = configuracion;

				if (ClienteMirerix == null)
				{
					ClienteMirerix = new MirerixClient(
						ConfiguracionServicioMirerix.URLMirerixService,
						ConfiguracionServicioMirerix.MirerixUser,
						ConfiguracionServicioMirerix.MirerixPassword);

					ClienteMirerix.Login();
				}

				CenterId = ConfiguracionServicioMirerix.MirerixIdCentroResidencial;
			}			
		}

		/// <summary>
		/// Id's de las zonas a eliminar en el destino
		/// </summary>
		protected override List<int> IDQualetoAEliminar
		{
			get
			{
				// Always empty, so this migrator never asks for any zone to be deleted.
				return new List<int>();
			}
		}

		/// <summary>
		/// Eliminar Zona
		/// </summary>
		/// <param name="id"></param>
		protected override void EliminarObjeto(int id)
		{
			// The id is translated through the migration table first; if there is no mapping or no
			// matching zone, nothing is deleted.
			var idPA = BuscarIDQualetoPorIDMigracion(id);
			if (idPA != null)
			{
				PLA_Zona zona = _DC.PLA_Zonas.FirstOrDefault(x => x.ID == (int)idPA);
				if (zona != null)
				{
					List<REC_Recurso> rec;
					zona.EliminarDeBD(_DC, false, out rec);
					_DC.SubmitChanges();
				}
			}
		}

		/// <summary>
		/// Lista de habitaciones y camas a migrar
		/// </summary>
		public override List<Servicio_Migracion.Migrador.ObjetoMigrable> ListaObjetosAMigrar
		{
			get
			{
				var result = new List<Servicio_Migracion.Migrador.ObjetoMigrable>();

				try
				{
					IEnumerable<ResidentWithRoomAndBed> roombeds = new List<ResidentWithRoomAndBed>();
					// The async call is blocked on with Wait inside Task.Run, so the property
					// stays synchronous; a failure surfaces as an AggregateException and is
					// wrapped below.
					Task.Run(async () => { roombeds = await ClienteMirerix.GetAsync<ResidentWithRoomAndBed>(string.Format("{0}{1}", Resources.UriResidentRoombed, CenterId)); }).Wait();

					foreach (ResidentWithRoomAndBed roombed in roombeds)
					{
						// Residents with no room are skipped entirely, so a bed without a room is
						// never migrated.
						if (!string.IsNullOrEmpty(roombed.Room))
						{
							//CREAR HABITACION SI NO EXISTE
							PLA_Zona prevRow = (PLA_Zona)result.FirstOrDefault(o => ((PLA_Zona)o.ObjetoAMigrar).Nombre.Equals(roombed.Room))?.ObjetoAMigrar;
							// Rooms are deduplicated by exact, case-sensitive name, so several
							// residents in the same room yield one room zone.
							if (prevRow == null)
								result.Add(new ObjetoMigrableHabitacionMirerix { IDTipoZona = Configuracion.IDZonaHabitacion.GetValueOrDefault(), IDPadre = 1, ObjetoAMigrar = new PLA_Zona { Nombre = roombed.Room, IDTipoZona = 1 } });

							// Beds are not deduplicated: two residents reporting the same room and
							// bed add two bed entries with the same name.
							if (roombed.Bed != null)
							{
								var idMirerixCama = ConstruirIdMirerixCama(roombed.Room, roombed.Bed);

								PLA_Zona rowCama = new PLA_Zona
								{
									IDTipoZona = 2,
									Nombre = ConstruirNombreCama(roombed.Room, roombed.Bed),
									PLA_Plaza = new PLA_Plaza()
								};
								rowCama.PLA_Plaza.Nombre = rowCama.Nombre;
								// The place type comes from the configured bed zone type and falls
								// back to 0 when that type is not found; Configuration.IDZonaCama
								// must have a value or this throws.
								rowCama.PLA_Plaza.IDTipoPlaza = _DC.PLA_TipoZonas.FirstOrDefault(z => z.ID == Configuracion.IDZonaCama.Value)?.IDTipoPlaza ?? 0;

								result.Add(new ObjetoMigrableCamaMirerix { IDTipoZona = (int)Configuracion.IDZonaCama, IdPadreMirerix = roombed.Room, ObjetoAMigrar = rowCama });
							}
						}
					}
				}
				catch (Exception ex)
				{
					throw new Exception(string.Format("Error leyendo los datos de Habitaciones y Camas. {0}", ex.Message), ex);
				}

				return result;
			}
		}

		/// <summary>
		/// Looks up the destination zone id mapped from a room name in the migration table; null if
		/// the room was never migrated.
		/// </summary>
		private static int? GetIdHnZonaHabitacion(string roomName)
		{
			return _DC.MIG_Migracions.FirstOrDefault(x => x.Tabla == ObjetoMigrableHabitacionMirerix.NombreTablaMigracion && x.Objeto == ConstruirIdMirerixHabitacion(roomName))?.IDQualeto;
		}

		/// <summary>The place of the migrated bed zone (the assignments name places, not zones).</summary>
		private static int? GetIdHnZonaCama(string roomName, string bedName)
		{
			int? idZona = _DC.MIG_Migracions.FirstOrDefault(x => x.Tabla == ObjetoMigrableCamaMirerix.NombreTablaMigracion && x.Objeto == ConstruirIdMirerixCama(roomName, bedName))?.IDQualeto;
			return _DC.PLA_Zonas.FirstOrDefault(z => z.ID == idZona)?.IDPlaza;
		}

		private static string ConstruirNombreCama(string roomName, string bedName)
		{
			return roomName + " - " + bedName;
		}

		private static string ConstruirIdMirerixHabitacion(string roomName)
		{
			return roomName;
		}

		/// <summary>
		/// Must build the same key as ConstruirNombreCama, e.g. room "12" and bed "A" give "12 -
		/// A", because bed lookups match on this string.
		/// </summary>
		private static string ConstruirIdMirerixCama(string roomName, string bedName)
		{
			return roomName + " - " + bedName;
		}

		/// <summary>
		/// Returns a new assignment only when the resident has none or the latest one (by start
		/// date) points to a different bed; otherwise null, meaning nothing changes.
		/// </summary>
		public PLA_AsignacionPlaza AsignacionActual(int idResidente, string idHabitacion, string idCama, DateTime datePlaceWasAssigned = new DateTime())
		{
			PLA_AsignacionPlaza result = null;
			PLA_AsignacionPlaza asignacionActual = _DC.PLA_AsignacionPlazas.Where(row => row.IDCliente == idResidente).OrderByDescending(x => x.FechaInicio).FirstOrDefault();
			if (asignacionActual == null || asignacionActual.IDPlaza != GetIdHnZonaCama(idHabitacion, idCama))
			{
				result = new PLA_AsignacionPlaza() { IDCliente = idResidente };
				// A default DateTime (year 1) or any date before 1900 is replaced by the current
				// time.
				result.FechaInicio = datePlaceWasAssigned.Year < 1900 ? DateTime.Now : datePlaceWasAssigned;
				result.Lunes = result.Martes = result.Miercoles = result.Jueves = result.Viernes = result.Sabado = result.Domingo = true;
				result.Observaciones = "";
				// Throws if the room and bed pair has no migrated bed zone, because the null id is
				// cast to int.
				result.IDPlaza = (int)GetIdHnZonaCama(idHabitacion, idCama);
			}
			return result;
		}
	}

}
