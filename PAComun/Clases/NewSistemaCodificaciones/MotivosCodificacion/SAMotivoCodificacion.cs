using System;
using System.Linq;
using BD;

namespace PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion
{
    /// <summary>A reason (SBA_TipoMotivoAccions row) given to a notice or an action, and where it is used.</summary>
    public partial class SAMotivoCodificacion
    {
        public int ID { get; set; }

        public string Nombre { get; set; }

        public static SAMotivoCodificacion DeBD(SBA_TipoMotivoAccion motivo, UsoDelTipoMotivoAccion uso, bool completo)
        {
            return motivo == null ? null : new SAMotivoCodificacion { ID = motivo.ID, Nombre = motivo.Nombre, QuienLoTieneAsignado = Asignaciones(motivo),
                IDPadre = motivo.IDPadre, IDTipoAccion = motivo.IDTipoAccion, IDImagen = motivo.IDImagen, CodigoImagen = motivo.CodigoImagen };
        }

        public static SAMotivoCodificacion DeBD(int idMotivo, BDDataContext dc, UsoDelTipoMotivoAccion uso, bool completo)
        {
            return DeBD(dc.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == idMotivo), uso, completo);
        }

        /// <summary>Stores the reason for that use: the reason row must exist.</summary>
        public void GuardarEnBD(UsoDelTipoMotivoAccion uso, BDDataContext dc)
        {
            if (!dc.SBA_TipoMotivoAccions.Any(x => x.ID == ID))
                throw new InvalidOperationException("Motivo desconocido: " + ID);
        }
    }

    /// <summary>Where a reason is used: for a notice, for a firing, or for a kind of use.</summary>
    public partial class UsoDelTipoMotivoAccion
    {
        public enum UsoDelTipo
        {
            Aviso,
            Disparo,
            Codificacion
        }

        public UsoDelTipo Tipo { get; }

        public SBA_Aviso Aviso { get; }

        public SBA_DisparoAviso Disparo { get; }

        public UsoDelTipoMotivoAccion(UsoDelTipo tipo) { Tipo = tipo; }

        public UsoDelTipoMotivoAccion(SBA_Aviso aviso) { Tipo = UsoDelTipo.Aviso; Aviso = aviso; }

        public UsoDelTipoMotivoAccion(SBA_DisparoAviso disparo) { Tipo = UsoDelTipo.Disparo; Disparo = disparo; }
    }
}
