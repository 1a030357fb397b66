/*
 * Holds one attachment's file name and raw bytes; the MIME type defaults to generic binary.
 */
namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos
{
    /// <summary>A file attached to an Evento_EnviarEmail.</summary>
    public class Adjunto
    {
        public string Nombre { get; set; }

        public byte[] Datos { get; set; }

        public string TipoMIME { get; set; } = "application/octet-stream";
    }
}
