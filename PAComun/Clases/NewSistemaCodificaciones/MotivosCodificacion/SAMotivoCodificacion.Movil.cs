using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using BD;

namespace PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion
{
    public partial class SAMotivoCodificacion
    {
        public string Descripcion { get; set; }

        /// <summary>Whether the coded work is done in the room.</summary>
        public bool RealizarEnHabitacion { get; set; }

        [XmlIgnore]
        public Image Imagen { get; set; }

        /// <summary>Code of a stock icon; null: Imagen is the reason's own.</summary>
        public int? CodigoImagen { get; set; }

        public List<SAParametroCodificacion> ListaParametros { get; set; } = new List<SAParametroCodificacion>();

        /// <summary>The worker types the reason is assigned to, and whether for alarms and/or tasks.</summary>
        [XmlIgnore]
        public Dictionary<SBA_TipoTrabajador.EnumTipoSistema, AsignacionMotivo> QuienLoTieneAsignado { get; set; } = new Dictionary<SBA_TipoTrabajador.EnumTipoSistema, AsignacionMotivo>();

        public class AsignacionMotivo
        {
            public bool Alarmas { get; set; }
            public bool Tareas { get; set; }
        }

        /// <summary>
        /// Rows of SBA_TipoMotivoAccion_TipoTrabajadors with a worker type: action type 5 codes alarms, 2 tasks. None when
        /// the reason's row was read by a context already closed.
        /// </summary>
        private static Dictionary<SBA_TipoTrabajador.EnumTipoSistema, AsignacionMotivo> Asignaciones(SBA_TipoMotivoAccion motivo)
        {
            try
            {
                return Asignaciones(motivo.SBA_TipoMotivoAccion_TipoTrabajadors.ToList());
            }
            catch (System.ObjectDisposedException)
            {
                return new Dictionary<SBA_TipoTrabajador.EnumTipoSistema, AsignacionMotivo>();
            }
        }

        private static Dictionary<SBA_TipoTrabajador.EnumTipoSistema, AsignacionMotivo> Asignaciones(List<SBA_TipoMotivoAccion_TipoTrabajador> filas)
        {
            return filas.Where(x => x.IDTipoTrabajador != null).GroupBy(x => x.IDTipoTrabajador.Value)
                .ToDictionary(g => (SBA_TipoTrabajador.EnumTipoSistema)g.Key, g => new AsignacionMotivo { Alarmas = g.Any(x => x.IDTipoAccion == 5), Tareas = g.Any(x => x.IDTipoAccion == 2) });
        }
    }
}
