using System.Collections.Generic;
using System.Linq;
using PAComun.SistemaAvisos;

namespace Servicio_AlarmasResidenciales.Clases
{
    /// <summary>A live notice held in memory: the notice and its live firings.</summary>
    public class AvisoVivo
    {
        public SAAviso Aviso { get; set; }

        public List<DisparoAviso> Disparos { get; set; } = new List<DisparoAviso>();

        /// <summary>The pending actions of all its firings.</summary>
        public List<SAAccion_Pendiente> AccionesPendientes
        {
            get { return Disparos.SelectMany(d => d.AccionesPendientes).ToList(); }
        }
    }

    /// <summary>A live firing of a notice, with its pending and done actions.</summary>
    public class DisparoAviso
    {
        public SADisparoAviso Disparo { get; set; }

        public List<SAAccion_Pendiente> AccionesPendientes { get; set; } = new List<SAAccion_Pendiente>();

        public List<SAAccion_Realizada> AccionesRealizadas { get; set; } = new List<SAAccion_Realizada>();
    }
}
