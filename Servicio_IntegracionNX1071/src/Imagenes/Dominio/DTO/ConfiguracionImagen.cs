/*
 * Immutable settings for preparing an image for a console: the bounding width and height and the
 * pixel format. ImagenesRepository keeps one of these for each image element type.
 */
using static PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen;

namespace Servicio_IntegracionNX1071.Imagenes.Dominio.DTO
{
    public class ConfiguracionImagen
    {
        public int Anchura { get; }
        public int Altura { get; }
        public TipoFormato Formato { get; }

        public ConfiguracionImagen(int anchura, int altura, TipoFormato formato)
        {
            Anchura = anchura;
            Altura = altura;
            Formato = formato;
        }
    }
}
