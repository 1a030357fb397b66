/*
 * Migrates persons as clients without updating their image: before saving, an assignment with no
 * place is dropped, and source document type 1 is mapped to a passport document type that is
 * found, or created, in the destination database.
 */
using BD;
using PAComun.Clases;
using PAComun.SistemaAvisos;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionMIRERIX.Properties;
using SyteRen.Models;
using SyteRen.Services;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable
{
	/// <summary>
	/// Residents are migrated without images, under the clients' migration table that the other migrators read.
	/// </summary>
	public class ObjetoMigrableClienteMirerix : ObjetoMigrableCliente
	{
		public override bool ActualizarImagen { get { return false; } }

		public override string TablaMigracion { get { return NombreTablaMigracion; } }

		protected override void Validar()
		{
			if (((PAC_Persona)ObjetoAMigrar).CLI_Cliente != null)
			{
				// Si la asignación no tiene plaza, se borra: el cliente no se asigna a ninguna habitación concreta sino al area indistinta.
				var asignacionActual = ((PAC_Persona)ObjetoAMigrar).CLI_Cliente.PLA_AsignacionPlazas.FirstOrDefault();
				// Only the first assignment is checked, but when its place is 0 every assignment
				// of the client is cleared.
				if (asignacionActual != null && asignacionActual.IDPlaza == 0)
					((PAC_Persona)ObjetoAMigrar).CLI_Cliente.PLA_AsignacionPlazas.Clear();
			}
		}

		public override int? BuscarTipoDocumento(int? idTipoDoc)
		{
			// Null or any type other than 1 gives -1; only type 1 leads to the passport lookup.
			if (idTipoDoc == null || idTipoDoc != 1)
				return -1;
			return BuscarTipoDocumentoPasaporte();
		}

		public int? BuscarTipoDocumentoPasaporte()
		{
			try
			{
				string cadenaTextoTipoDocumentoPasaporte = "Pasaporte";
				// Both sides are lowercased, so an existing type stored in any casing of the text
				// is reused instead of a second one being inserted.
				if (!_DC.PAC_TipoDocumentos.Any(td => td.Texto.ToLower() == cadenaTextoTipoDocumentoPasaporte.ToLower()))
				{
					PAC_TipoDocumento ptd = new PAC_TipoDocumento() { Texto = cadenaTextoTipoDocumentoPasaporte, Modificable = true, Eliminable = true };
					_DC.PAC_TipoDocumentos.InsertOnSubmit(ptd);
					_DC.SubmitChanges();
					// SubmitChanges runs before ID is read, so the new row's generated key is
					// returned.
					return ptd.ID;
				}
				else
				{
					PAC_TipoDocumento ptd = _DC.PAC_TipoDocumentos.FirstOrDefault(td => td.Texto.ToLower() == cadenaTextoTipoDocumentoPasaporte.ToLower());
					if (ptd != null)
						return ptd.ID;
					else
						return null;
				}
			}
			catch (Exception ex)
			{
				throw new Exception(String.Format("Error buscando/creando el tipo de documento PASAPORTE en la BBDD de Qualeto. {0}", ex.Message), ex);
			}
		}
	}

}
