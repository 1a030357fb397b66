/*
 * Image file formats whose implicit values run from 0 (Jpg) to 4 (Emf) in declaration order.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;

namespace Servicio_IntegracionNX1071.Imagenes.Dominio.Enum
{
    public enum TipoImagen
    {
        Jpg,
        Bitmap,
        Png,
        Wmf,
        Emf
    }

}
