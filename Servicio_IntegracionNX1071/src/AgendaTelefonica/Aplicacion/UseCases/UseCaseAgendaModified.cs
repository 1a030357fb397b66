/*
 * Reloads the phone agenda from storage and pushes the complete list to every known console.
 * DoAction refreshes before calling GetAll so the message carries the newly loaded entries. One
 * message object is built once and sent to each console in turn, with an information log before
 * each send.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAgenda;

namespace Servicio_IntegracionNX1071.AgendaTelefonica.Aplicacion.UseCases
{
    public class UseCaseAgendaModified
    {
        private Shared.InterfacesServicio _Repo;

        public UseCaseAgendaModified(Shared.InterfacesServicio repo)
        {
            this._Repo = repo;
        }

        public void DoAction()
        {
            // The result of RefreshAll is not checked; any exception it throws stops DoAction
            // before any console is contacted.
            this._Repo.RepoAgendas.RefreshAll();
            var agendaCompleta = this._Repo.RepoAgendas.GetAll();

            var mensaje = new MensajeAgenda(agendaCompleta);

            var consolas = this._Repo.RepoConsolas.GetAll();
            foreach(var consola in consolas)
            {
                this._Repo.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando agenda en la consola", "0x00F103");
                consola.EnviarMensaje(mensaje);
            }
        }
    }
}
