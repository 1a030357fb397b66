/*
 * Declares the image repository. Four setters store a ConfiguracionImagen for the system, motivo,
 * employee and patient element kinds. For a given image id, the reads return a hash string that
 * also depends on a TipoElementoImagen, a GestorImagen.TipoFormato, and the content as a string.
 * It further declares removal by id and two queries that return lists of image ids.
 */
using System.Collections.Generic;

using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;

using Servicio_IntegracionNX1071.Imagenes.Dominio.DTO;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Enum;

namespace Servicio_IntegracionNX1071.Imagenes.Dominio
{
    public interface IImagenesRepository
    {
        void SetFormatoImagenSistema(ConfiguracionImagen config);
        void SetFormatoImagenMotivo(ConfiguracionImagen config);
        void SetFormatoImagenEmpleado(ConfiguracionImagen config);
        void SetFormatoImagenPaciente(ConfiguracionImagen config);

        string GetHash(int idImagen, TipoElementoImagen tipoImagen);
        GestorImagen.TipoFormato GetFormato(int idImagen);
        string GetContenidoImagen(int idImagen);

        void RemoveImage(int idImagen);

        List<int> GetIdImagenesSalvaPantallas();
        List<int> GetIdImagenesPantallaCliente();
    }
}
