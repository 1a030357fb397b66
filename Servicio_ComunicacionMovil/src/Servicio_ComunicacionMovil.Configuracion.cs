using System.Linq;
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Enum;

namespace Servicio_ComunicacionMovil
{
    public partial class Servicio_ComunicacionMovil
    {
        /// <summary>
        /// Reads the alarm engine's settings (part 016, PGT_Servicios row 5; its defaults when none is stored): whether
        /// alarms and tasks are attended only with a presence in the room.
        /// </summary>
        private void ActualizarConfigServicioAlarmas(BDDataContext dc)
        {
            ConfiguracionServicioAlarmasResidenciales config = dc.PGT_Servicios.FirstOrDefault(x => x.ID == 5 && x.Tipo == 0)?.LeerConfiguracion() as ConfiguracionServicioAlarmasResidenciales
                ?? new ConfiguracionServicioAlarmasResidenciales();
            AtenderAlarmasSoloSiHayPresencia = config.ObligatorioPresenciaParaAtenderAlarma;
            AtenderTareasSoloSiHayPresencia = config.PresenciaParaAtenderTareas != TPresenciaParaAtenderTareas.NO_OBLIGATORIO;
        }
    }
}
