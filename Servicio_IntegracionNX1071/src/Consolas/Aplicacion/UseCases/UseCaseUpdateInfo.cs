/*
 * Pushes the full configuration parameter list to one console, identified by id, when that console
 * is connected. It then records the periodic update time for that console through
 * IActualizacionPeriodicaConsolas. A failed lookup ends the action silently. A console that is not
 * connected is skipped and its time is not recorded.
 */
using System;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Consolas.Aplicacion.UseCases
{
    public  class UseCaseUpdateInfo
    {
        private InterfacesServicio _Repo;
        private IActualizacionPeriodicaConsolas _Actualizacion;
        private int _IdConsola;

        public UseCaseUpdateInfo(InterfacesServicio repo, IActualizacionPeriodicaConsolas actualizacion, int idConsola)
        {
            _Repo = repo;
            _Actualizacion = actualizacion;
            _IdConsola = idConsola;
        }

        public void DoAction()
        {
            Consola consola = null;
            try
            {
                consola = _Repo.RepoConsolas.Get(_IdConsola);
            }
            catch (Exception) { return; } //puede ser que se haya borrado la consola

            if(consola.GetEstadoConexion() == Comunicacion.Dominio.Enum.EstadoConexion.CONECTADO)
            {
                _Repo.LogEventos.MensajeAtencion(consola.DireccionIP, consola.DireccionMAC,
                "Iniciando la actualización completa de la configuración de la consola", "0x02A103");

                //1.- Enviar lista de parámetros de configuración
                _Repo.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando parámetros de configuración en la consola", "0x02A103");

                // The message is built from the service interfaces and the console's stored
                // configuration.
                Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaParametros.MensajeConfigParametros msg = new Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaParametros.MensajeConfigParametros(_Repo, consola.Configuracion);
                consola.EnviarMensaje(msg);

                // Reached only after the message was handed to the console.
                _Actualizacion.ActualizarFechaUltimaActualizacionPeriodica(_IdConsola);
            }           
        }
    }
}
