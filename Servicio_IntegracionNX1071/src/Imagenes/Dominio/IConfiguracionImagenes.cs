/*
 * Exposes four read-only ConfiguracionImagen settings, one each for Sistema, Motivos, Pacientes
 * and Empleados images, matching the four format setters of IImagenesRepository.
 */
using Servicio_IntegracionNX1071.Imagenes.Dominio.DTO;

namespace Servicio_IntegracionNX1071.Imagenes.Dominio
{
    public interface IConfiguracionImagenes
    {
        ConfiguracionImagen ConfiguracionImagenesSistema { get; }
        ConfiguracionImagen ConfiguracionImagenesMotivos { get; }
        ConfiguracionImagen ConfiguracionImagenesPacientes { get; }
        ConfiguracionImagen ConfiguracionImagenesEmpleados { get; }
    }
}
