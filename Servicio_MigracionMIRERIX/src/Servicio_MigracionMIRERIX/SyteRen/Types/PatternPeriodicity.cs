namespace Servicio_MigracionMIRERIX.SyteRen.Types
{
	/// <remarks/>
	internal enum PatternPeriodicity
	{

		/// <remarks/>
		NoEspecificado,

		/// <remarks/>
		Cada2Semanas,

		/// <remarks/>
		Cada4Semanas,

		/// <remarks/>
		CadaNumeroDeDias,

		/// <remarks/>
		Diaria,

		/// <remarks/>
		VariosDiasALaSemana,

		/// <remarks/>
		VariosDiasAlMes,

		/// <remarks/>
		SinFechasPredefinidas,

		/// <remarks/>
		FechasEsporadicas,
	}
}
