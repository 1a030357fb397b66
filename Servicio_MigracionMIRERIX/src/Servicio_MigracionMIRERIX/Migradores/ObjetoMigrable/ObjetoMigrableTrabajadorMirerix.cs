/*
 * Migrates workers with their PIN and without updating their images, and gives the migrated
 * worker's user the profile of the worker's group.
 */
using BD;
using static Servicio_Migracion.Migrador;
using System;
using System.Linq;

namespace Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable
{
	public class ObjetoMigrableTrabajadorMirerix : ObjetoMigrableTrabajador
	{
		public override bool MigrarPINTrabajador { get { return true; } }
		public override bool ActualizarImagen { get { return false; } }

		protected override void AsociarUsuarioGrupo()
		{
			try
			{
				// Returns without change when there is no group, when the group has no profile, or
				// when no migrated worker is found.
				if (IDGrupo == null)
					return;

				int? idPerfilQualeto = null;
				idPerfilQualeto = _DC.TRA_GrupoTrabajadors.FirstOrDefault(gt => gt.ID == IDGrupo)?.IDPerfil;
				if (idPerfilQualeto == null)
					return;

				// The destination worker is found through the migration record of IDObjetoAMigrar.
				int? idQualeTo = BuscarIDQualetoDesdeIDOrigen(IDObjetoAMigrar, TablaMigracion);

				TRA_Trabajador trabajador = _DC.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == (int)idQualeTo);
				if (trabajador == null)
					return;

				PGT_Usuario usuarioQualeto = _DC.PGT_Usuarios.First(u => u.ID == trabajador.IDUsuario);
				if (usuarioQualeto == null)
					return;

				PGT_Perfil perfilQualeto = _DC.PGT_Perfils.First(p => p.ID == (int)idPerfilQualeto);

				// The user-profile link is inserted only when it is missing, so running the
				// migration again adds no duplicate.
				if (!_DC.PGT_Usuario_Perfils.Any(up => up.IDUsuario == usuarioQualeto.ID && up.IDPerfil == perfilQualeto.ID))
				{
					PGT_Usuario_Perfil nuevaRelacion = new PGT_Usuario_Perfil()
					{
						PGT_Usuario = usuarioQualeto,
						PGT_Perfil = perfilQualeto
					};
					_DC.PGT_Usuario_Perfils.InsertOnSubmit(nuevaRelacion);
					_DC.SubmitChanges();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}

}
