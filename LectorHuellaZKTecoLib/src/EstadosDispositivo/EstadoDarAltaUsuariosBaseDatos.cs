/*
 * Device state that walks the database users by index, one per tick. It moves on only when the
 * device's check for the current index returns true, and it stamps the device's last-update time
 * on exit.
 */
using System;

namespace LectorHuellaZKTecoLib.EstadosDispositivo
{

    internal sealed class EstadoDarAltaUsuariosBaseDatos : EstadoDispositivo
    {
        int indice;

        internal EstadoDarAltaUsuariosBaseDatos(ZKDispositivo dispositivo) : base(dispositivo)
        {
        }

        internal override void Activar()
        {
            InformarActivacion();
            // Reset on every activation, so each pass starts from index 0.
            indice = 0;
        }

        internal override void OnMetodoPeriodico()
        {
            // A false result keeps the index, so the same user is checked again on the next tick.
            if (_Dispositivo.ComprobarAltaUsuarioBaseDatos(indice)) {
                indice++;    
            }
        }

        internal override void Desactivar()
        {
            InformarDesactivacion();
           _Dispositivo.FechaUltimaActualizacion = DateTime.Now;
        }
    }

}
