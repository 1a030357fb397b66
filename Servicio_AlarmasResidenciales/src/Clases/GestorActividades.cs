using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.NewSistemaCodificaciones;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.SistemaAvisos;

namespace Servicio_AlarmasResidenciales.Clases
{
    /// <summary>Staff activities: the firings attended during a presence (SBA_Presencia_Atencions), and hourly codings done.</summary>
    public class GestorActividades
    {
        /// <summary>Links each firing to the presence (once); the caller submits.</summary>
        public void AsignarDisparosAActividad(BDDataContext dc, int? idPresencia, List<SADisparoAviso> disparos)
        {
            if (idPresencia == null)
                return;
            foreach (SADisparoAviso disparo in disparos.Where(d => d != null))
            {
                if (!dc.SBA_Presencia_Atencions.Any(x => x.IDPresencia == idPresencia.Value && x.IDDisparo == disparo.IDDisparoAviso))
                    dc.SBA_Presencia_Atencions.InsertOnSubmit(new SBA_Presencia_Atencion { IDPresencia = idPresencia.Value, IDDisparo = disparo.IDDisparoAviso });
            }
        }

        /// <summary>Notes the hourly coding as done at the event's date.</summary>
        public bool RealizarAccion(NewEventoCodificacionTerminal ev, Accion accion)
        {
            accion.FechaUltimaRealizacion = ev.Fecha;
            return true;
        }
    }
}
