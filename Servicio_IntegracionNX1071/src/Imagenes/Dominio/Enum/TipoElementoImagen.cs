/*
 * Kinds of element an image can belong to, numbered 0 to 3, passed to IImagenesRepository.GetHash.
 */
namespace Servicio_IntegracionNX1071.Imagenes.Dominio.Enum
{

    public enum TipoElementoImagen
    {
        Imagen_Sistema = 0,
        Imagen_Motivo = 1,
        Imagen_Empleado = 2,
        Imagen_Paciente = 3
    }
}
