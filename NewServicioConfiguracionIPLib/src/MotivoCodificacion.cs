/*
 * Holds one coding reason's fields and optional image, and compares two reasons field by field.
 * The image bytes live in Imagen. BufferImagen reads through Imagen and creates it on the first
 * write. EsIgual compares images by their hex text only when both reasons have one.
 */
using System;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos;

namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// A coding reason as one row of the terminal's TER_MotivosCodificacionEx, with its image of
    /// TER_ImagenMotivos.
    /// </summary>
    public class MotivoCodificacion
    {
        public int Identificador { get; set; }
        public int? IdPadre { get; set; }
        public string Texto { get; set; }
        public int IdTipo { get; set; }
        public int? MascaraPersonal { get; set; }
        public int? Prioridad { get; set; }
        public int? PermitirVacio { get; set; }
        public string Parametros { get; set; }
        public int? IdCodigoIcono { get; set; }
        public ImagenMotivoCodificacion Imagen { get; set; }

        public byte[] BufferImagen
        {
            get { return Imagen?.BufferImagen; }
            set
            {
                // A write creates Imagen on demand, so even setting null leaves an Imagen whose
                // buffer is null, and TieneImagen is then false.
                if (Imagen == null) Imagen = new ImagenMotivoCodificacion();
                Imagen.BufferImagen = value;
            }
        }

        public bool TieneImagen => BufferImagen != null && BufferImagen.Length > 0;

        /// <summary>The image as hexadecimal digits, for the 0x literal of the insert.</summary>
        public string GetImagenToString()
        {
            // Bytes 0x0A, 0xFF give "0AFF". BitConverter throws on a null buffer, and EsIgual
            // calls this only when TieneImagen is true.
            return BitConverter.ToString(BufferImagen).Replace("-", "");
        }

        public bool EsIgual(MotivoCodificacion motivo)
        {
            // motivo must not be null. Two nulls in nullable fields compare equal, while a null
            // and a value differ. Texts compare ordinally and case-sensitively.
            if (motivo.Identificador != Identificador || motivo.IdPadre != IdPadre || motivo.Texto != Texto || motivo.IdTipo != IdTipo
                || motivo.MascaraPersonal != MascaraPersonal || motivo.Prioridad != Prioridad || motivo.PermitirVacio != PermitirVacio
                || motivo.Parametros != Parametros || motivo.IdCodigoIcono != IdCodigoIcono || motivo.TieneImagen != TieneImagen)
                return false;
            // When neither reason has an image they are equal here; when both do, the hex texts
            // must match.
            return !TieneImagen || GetImagenToString() == motivo.GetImagenToString();
        }
    }
}
