/*
 * Handles a change in a terminal's configuration by refreshing that terminal in the terminal
 * repository and resending the connection list to each console that the refresh reports as
 * affected. Refresh returns the IDs of those consoles; each ID is looked up, and IDs with no
 * console are skipped. For each console, the message combines that console's main and backup
 * connections, looked up by its IDRecurso, with the ID-to-IP map of all consoles.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaConexiones;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Terminales.Dominio;

namespace Servicio_IntegracionNX1071.Terminales.Aplicacion.UseCases
{
    public class UseCaseTerminalConfigModified
    {
        private ITerminalRepository _RepoTerminales;
        private IConsolasRepository _RepoConsolas;
        private ILoggerEventos _LogEventos;
        public UseCaseTerminalConfigModified(ITerminalRepository repoTerminales, IConsolasRepository repoConsolas, ILoggerEventos logEventos)
        {
            _RepoTerminales = repoTerminales;
            _RepoConsolas = repoConsolas;
            _LogEventos = logEventos;
        }

        public void DoAction(int idTerminal)
        {
            var idsConsolas = _RepoTerminales.Refresh(idTerminal);
            // Exceptions from Refresh or from the console lookup are not caught here and stop the
            // whole update.
            foreach (var idConsola in idsConsolas)
            {
                var consola = _RepoConsolas.Get(idConsola);
                if (consola != null)
                {
                    _LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando lista de terminales en la consola","0x000681");
                    try
                    {
                        var mensajeConf = new MensajeListaConexiones(consola.DireccionIP,
                                                                 _RepoTerminales.GetConexionesPrincipales(consola.IDRecurso),
                                                                 _RepoTerminales.GetConexionesReserva(consola.IDRecurso),
                                                                 _RepoConsolas.GetConsolesIdIPAddress());
                        consola.EnviarMensaje(mensajeConf);
                    }
                    catch (System.Exception ex)
                    {
                        // A failure while building or sending the message for one console is
                        // logged, and the loop moves on to the next console.
                        _LogEventos.MensajeExcepcion(consola.DireccionIP, consola.DireccionMAC, "Error actualizando la lista de terminales en la consola", "0x000680", ex);
                    }
                }                
            }           
        }
    }
}
