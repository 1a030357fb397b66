/*
 * Reloads consoles, terminals and patients from their repositories. It then sends each connected
 * console its updated main and reserve connection lists, along with the id-to-IP list of all
 * consoles. Consoles that are not connected get nothing here.
 */
using System;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Consolas.Aplicacion.UseCases
{
    public class UseCaseZonesTreeModified
    {
        private InterfacesServicio _Repo;
        public UseCaseZonesTreeModified(InterfacesServicio repo)
        {
           _Repo = repo;

        }
        public void DoAction()
        {
            _Repo.RepoConsolas.RefreshAll();
            _Repo.RepoTerminales.RefreshAll();
            // Patients are refreshed from the terminal repository, so terminals must be reloaded
            // first.
            _Repo.RepoPacientes.RefreshAll(_Repo.RepoTerminales);

            foreach (Consolas.Dominio.Consola c in _Repo.RepoConsolas.GetAll())
            {
                if (c.GetEstadoConexion() == Comunicacion.Dominio.Enum.EstadoConexion.CONECTADO)
                {
                    // The connections are looked up by the console's IDRecurso, using the data
                    // refreshed above.
                    Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaConexiones.MensajeListaConexiones mconexiones = new Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaConexiones.MensajeListaConexiones(c.DireccionIP,
                    _Repo.RepoTerminales.GetConexionesPrincipales(c.IDRecurso), _Repo.RepoTerminales.GetConexionesReserva(c.IDRecurso), _Repo.RepoConsolas.GetConsolesIdIPAddress());
                    _Repo.LogEventos.MensajeInformacion(c.DireccionIP, c.DireccionMAC, "Actualizando lista de conexiones en la consola", "0x00A103");
                    c.EnviarMensaje(mconexiones );
                }
            }
        }
    }
}
