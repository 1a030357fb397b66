/*
 * Declares image loading by id under a given ConfiguracionImagen, plus two queries that return
 * lists of image ids, one for SalvaPantallas and one for PantallaCliente.
 */
using System.Collections.Generic;

using Servicio_IntegracionNX1071.Imagenes.Dominio.DTO;

namespace Servicio_IntegracionNX1071.Imagenes.Dominio
{
    public interface IImagenesPersistence
    {
        Imagen Get(int idImagen, ConfiguracionImagen configImagen);

        List<int> GetImagenesSalvaPantallas();

        List<int> GetImagenesPantallaCliente();
    }
}
