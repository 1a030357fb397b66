/*
 * Gathers the service's shared dependencies behind one interface: two loggers, ten domain
 * repositories, the periodic console refresh tracker, an event sender and the service
 * configuration. Every member except EnviarEventoAlServidor is a read-only property, so holders of
 * this interface can read these objects but cannot replace them.
 */
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio;
using PGNucleo;

using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.Imagenes.Dominio;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio;
using Servicio_IntegracionNX1071.Pacientes.Dominio;
using Servicio_IntegracionNX1071.Presencias.Dominio;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Terminales.Dominio;
using Servicio_IntegracionNX1071.TiposEmpleado.Dominio;
using Servicio_IntegracionNX1071.AgendaTelefonica.Dominio;

namespace Servicio_IntegracionNX1071.Shared
{
    public interface InterfacesServicio
    {
        ILoggerEventos LogEventos { get; }
        ILoggerConsolas LogConsolas { get; }

        IConsolasRepository RepoConsolas { get; }
        /// <summary>
        /// This property is one source of the ITerminalRepository that
        /// IPacientesRepository.RefreshAll requires as its argument.
        /// </summary>
        ITerminalRepository RepoTerminales { get; }
        IEmpleadoRepository RepoEmpleados { get; }
        ITipoEmpleadoRepository RepoTipoEmpleados { get; }
        IMotivosRepository RepoMotivos { get; }
        IPacientesRepository RepoPacientes { get; }
        IImagenesRepository RepoImagenes { get; }
        IAvisosRepository RepoAvisos { get; }
        IPresenciaRepository RepoPresencias { get; }
        IAgendaRepository RepoAgendas { get; }

        IActualizacionPeriodicaConsolas ActualizacionPeriodicaConsolas { get; }
        /// <summary>
        /// This is the only method on the interface, and it takes a PGEvento from the PGNucleo
        /// namespace.
        /// </summary>
        void EnviarEventoAlServidor(PGEvento evento);

        /// <summary>
        /// Despite the Get prefix this is a property, and it returns the ServicioIntegracionNX1071
        /// configuration type.
        /// </summary>
        ServicioIntegracionNX1071 GetConfiguracionServicio { get; }
    }
}
