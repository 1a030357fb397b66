/*
 * Declares console state logging: add or remove a console, update its info, status, logged-in
 * worker name or equipment type, or clear all consoles. Four calls take a console id, two take a
 * whole Consola object, and clearing takes none.
 */
using Servicio_IntegracionNX1071.Consolas.Dominio;

namespace Servicio_IntegracionNX1071.Shared.Loggers
{
    public interface ILoggerConsolas
    {
        void NuevaConsola(Consola consola);
        void EliminarConsola(int idConsola);
        void ActualizarInfoConsola(Consola consola);
        void ActualizarEstadoConsola(int idConsola, string estado);
        void ActualizarTrabajadorLogado(int idConsola, string nombre);
        void ActualizarTipoEquipo(int idConsola, string tipoEquipo);
        void EliminarTodasConsolas();
    }
}
