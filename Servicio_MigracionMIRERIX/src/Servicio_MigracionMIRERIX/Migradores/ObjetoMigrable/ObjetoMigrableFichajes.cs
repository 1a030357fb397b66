using BD;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionMIRERIX.Properties;
using SyteRen.Models;
using SyteRen.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable
{
	/// <summary>
	/// Sends a clock-in record to MIRERIX and returns the id MIRERIX assigns.
	/// </summary>
	public class ObjetoMigrableFichajes : Servicio_Migracion.Migrador.ObjetoMigrable
	{
		/// <summary>
		/// Tabla del origen que se migrará
		/// </summary>
		public override string TablaMigracion { get { return "Fichaje"; } }

		public override object IDObjetoAMigrar { get { return ((EmployeeFichaje)ObjetoAMigrar).Id; } }

		public MirerixClient ClienteMirerix { get; set; }

		public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicio { get; set; }

		public int CenterId { get; set; }

		/// <summary>The ID of the clock-in listed before this one (the last one exported, for the first).</summary>
		public long IDAnterior { get; set; }

		public override int? ModificarObjetoEnDestino(int id)
		{
			return int.Parse(IDObjetoAMigrar.ToString());
		}

		public override int NuevoObjetoEnDestino()
		{
			if (ObjetoDestino == null)
				GuardarComoObjetoDestino();

			// One whose predecessor was not sent waits for the next run.
			if (ConfiguracionServicio.IDUltimoFichajeMigrado != IDAnterior)
				return -1;

			EmployeeFichajeInsertResponse respuesta = null;
			Task.Run(async () => { respuesta = await ClienteMirerix.PostAsync<EmployeeFichaje, EmployeeFichajeInsertResponse>(Resources.UriEmployeeFichajeInsert, (EmployeeFichaje)ObjetoDestino); }).Wait();
			ConfiguracionServicio.IDUltimoFichajeMigrado = ((EmployeeFichaje)ObjetoAMigrar).Id;
			ConfiguracionServicio.EscribirEnBD(PGNucleo.PGConfiguracion.TipoConfiguracion.Host, 89);

			// A null response from MIRERIX is reported as -1 rather than as an error.
			if (respuesta == null)
				return -1;

			return respuesta.Id;
		}

		protected override void GuardarComoObjetoDestino()
		{
			EmployeeFichaje nuevaAccion = (EmployeeFichaje)ObjetoAMigrar;

			#region ORIGEN DE LA ACCION

			if (nuevaAccion.Type == null)
				nuevaAccion.Type = 2; // todo tipo de acción es efectuada por trabajador por el momento

			// CenterId and Created_by are always overwritten; Created_by is null when the worker
			// has no matching person.
			nuevaAccion.CenterId = CenterId.ToString();
			nuevaAccion.Created_by = _DC.PAC_Personas.FirstOrDefault(x => x.ID == nuevaAccion.IDTrabajador)?.NombreCompleto;

			#endregion

			ObjetoDestino = nuevaAccion;
		}

		protected override void Validar()
		{
			
		}
	}

}
