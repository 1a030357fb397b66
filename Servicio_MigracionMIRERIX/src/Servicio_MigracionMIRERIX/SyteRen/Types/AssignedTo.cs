namespace Servicio_MigracionMIRERIX.SyteRen.Types
{
	/// <remarks/>
	internal enum AssignedTo
	{

		/// <remarks/>
		NoEspecificado,

		/// <remarks/>
		AlCentro,

		/// <remarks/>
		AUnResidenteOGrupoDeResidentes,

		/// <remarks/>
		ATodosLosResidentesActivos,
	}
}
