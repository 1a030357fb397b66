using System;
using System.Linq;
using BD;
using PGNucleo;

namespace PAComun
{
    /// <summary>Modules' settings and the tariff versions of the call accounting service (part 054).</summary>
    public static partial class ExtensionBD
    {
        public static object LeerConfiguracion(this PGT_Modulo modulo)
        {
            return string.IsNullOrEmpty(modulo?.Configuracion) ? null : PGObjetoSerializableXML.Deserializar(modulo.Configuracion);
        }

        /// <summary>The operator's time tariff in force now (the latest applied), or null.</summary>
        public static TAR_VersionTarifaTiempo BuscarVersionActual(this TAR_Operador operador)
        {
            return operador.TAR_VersionTarifaTiempos.Where(x => x.TAR_VersionTarifa.FechaAplicacion <= DateTime.Now)
                .OrderByDescending(x => x.TAR_VersionTarifa.FechaAplicacion).FirstOrDefault();
        }

        /// <summary>Deletes the time tariff with its version (on the next SubmitChanges).</summary>
        public static void EliminarElemento(this TAR_VersionTarifaTiempo version, BDDataContext dc)
        {
            TAR_VersionTarifa v = version.TAR_VersionTarifa;
            dc.TAR_VersionTarifaTiempos.DeleteOnSubmit(version);
            dc.TAR_VersionTarifas.DeleteOnSubmit(v);
        }
    }
}
