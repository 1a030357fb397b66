/*
 * Posts care registers to MIRERIX: the source object is sent unchanged as the destination object,
 * and only a non-null response writes the migration record and the migrated mark. ExisteEnDestino
 * is always null, and ActualizarObjetoEnDestino returns null.
 */
using Newtonsoft.Json;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionMIRERIX.Properties;
using SyteRen.Models;
using SyteRen.Services;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable
{
	public class ObjetoMigrableTareaMirerix : Servicio_Migracion.Migrador.ObjetoMigrable
	{
		int _IdObjetoAMigrar;
		public string NombreTrabajadorQualeto { get; set; }
		public string NombreMotivoAccion { get; set; }
		public TipoMotivo TipoMotivo { get; set; }
		public bool EsTipoMotivoResiplus { get; set; }

		/// <summary>
		/// Source id set by the caller; it serves as IDObjetoAMigrar and as the key for the
		/// migration record and the migrated mark.
		/// </summary>
		public int IDTareaAExportar { get { return _IdObjetoAMigrar; } set { _IdObjetoAMigrar = value; } }
		public override object IDObjetoAMigrar { get { return _IdObjetoAMigrar; } }

		/// <summary>
		/// Tabla del origen que se migrará
		/// </summary>
		public override string TablaMigracion { get { return "Tarea"; } }

		public static string NombreTablaMigracion { get { return "Tarea"; } }

		public MirerixClient ClienteMirerix { get; set; }

		public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicio { get; set; }

		public int CenterId { get; set; }

		public override int? ExisteEnDestino
		{
			get { return null; }
		}

		/// <summary>
		/// Insertion goes straight to NuevoObjetoEnDestino.
		/// </summary>
		public override int InsertarObjetoEnDestino()
		{
			return NuevoObjetoEnDestino();
		}

		public override int? ActualizarObjetoEnDestino(int id)
		{
			return null;
		}

		public override int? ModificarObjetoEnDestino(int id)
		{
			// Returns the source id parsed as an integer without contacting MIRERIX.
			return int.Parse(IDObjetoAMigrar.ToString());
		}

		public override int NuevoObjetoEnDestino()
		{
			if (ObjetoDestino == null)
				GuardarComoObjetoDestino();

			CareRegisterSaved respuesta = null;
			Task.Run(async () => { respuesta = await ClienteMirerix.PostAsync<CareRegisterToSave, CareRegisterSaved>(Resources.UriCareRegistration, (CareRegisterToSave)ObjetoDestino); }).Wait();

			// A null response returns -1 and writes neither the migration record nor the migrated
			// mark, so the task is retried.
			int res = respuesta != null ? respuesta.Id : -1;
			if (respuesta != null)
			{
				// The record links the source id to the id that MIRERIX returned.
				NuevoRegistroMigracion(IDTareaAExportar, res, TablaMigracion);
				MarcarComoMigrado(IDTareaAExportar, NombreTablaMigracion);
			}
			return res;
		}

		protected override void GuardarComoObjetoDestino()
		{
			// No mapping is done; the cast throws if ObjetoAMigrar is not a CareRegisterToSave.
			ObjetoDestino = (CareRegisterToSave)ObjetoAMigrar;
		}

		protected override void Validar()
		{

		}
	}

}
