/*
 * Holds one console's identity and configuration and forwards link operations to an
 * IComunicacionConsola created by IniciarComunicacion. Until that call every link method does
 * nothing and GetEstadoConexion reports SIN_INICIALIZAR, so the owner must start the link before
 * expecting a connection. The logged-in worker is kept only in memory, and Logout also clears the
 * worker shown in the repository's console log.
 */
using PAComun.ConfiguracionRecursosXML;
using Servicio_IntegracionNX1071.Comunicacion.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.DTO;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Enum;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Comunicacion.Infraestructura;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Consolas.Dominio
{
    /// <summary>
    /// An NX1071 console (a −94 resource): its addresses from its configuration, its link (ComunicacionConsola) and
    /// the worker logged in on it.
    /// </summary>
    public class Consola
    {
        /// <summary>
        /// Stays null until IniciarComunicacion, which the null-conditional calls below rely on.
        /// </summary>
        private IComunicacionConsola _Comunicacion;
        private InterfacesServicio _Repo;
        private int? _IDTrabajadorLogado;

        public int IDRecurso { get; }
        public int IDTipoRecurso { get; }
        public string Nombre { get; }
        public string Zona { get; }
        public NX1071 Configuracion { get; }
        public string DireccionIP => Configuracion.IP;
        public string DireccionMAC => Configuracion.MAC;
        public string MascaraRed => Configuracion.MascaraRed;
        public string Gateway => Configuracion.Gateway;

        public Consola(int idRecurso, int idTipoRecurso, string nombre, string zona, NX1071 configuracion)
        {
            IDRecurso = idRecurso;
            IDTipoRecurso = idTipoRecurso;
            Nombre = nombre;
            Zona = zona;
            // A null configuration becomes an empty NX1071, so the address properties never
            // dereference null.
            Configuracion = configuracion ?? new NX1071();
        }

        /// <summary>
        /// Keeps repo for Logout, then builds a link bound to this console and starts it.
        /// </summary>
        public void IniciarComunicacion(InterfacesServicio repo, InfoComunicacionDTO infoComunicacion)
        {
            _Repo = repo;
            _Comunicacion = new ComunicacionConsola(repo, this, infoComunicacion);
            _Comunicacion.IniciarComunicacion();
        }

        /// <summary>
        /// Sets the state to NO_CONECTADO after finishing the link, so GetEstadoConexion reports it
        /// closed.
        /// </summary>
        public void CerrarConexion()
        {
            _Comunicacion?.FinalizarComunicacion();
            _Comunicacion?.SetEstadoConexion(EstadoConexion.NO_CONECTADO);
        }

        /// <summary>The UDP set-up is done: the TCP link starts.</summary>
        public void IdentificacionUDP_OK() { _Comunicacion?.IdentificacionUDPFinalizada(); }

        public void SetCryptoKey(string key) { _Comunicacion?.SetClaveEncriptacion(key); }

        public EstadoConexion GetEstadoConexion() { return _Comunicacion == null ? EstadoConexion.SIN_INICIALIZAR : _Comunicacion.GetEstadoConexion(); }

        public void SetEstadoConexion(EstadoConexion estado) { _Comunicacion?.SetEstadoConexion(estado); }

        public void EnviarMensaje(MensajeAEnviar mensaje) { _Comunicacion?.EnviarMensaje(mensaje); }

        public void Login(int idTrabajador, string nombre)
        {
            // Stores the ID that GetIDTrabajadorLogado later returns.
            _IDTrabajadorLogado = idTrabajador;
        }

        public void Logout()
        {
            _IDTrabajadorLogado = null;
            // Passing an empty name clears the worker shown for this console; nothing is updated
            // if no link was ever started, since _Repo is set only by IniciarComunicacion.
            _Repo?.LogConsolas.ActualizarTrabajadorLogado(IDRecurso, "");
        }

        public int? GetIDTrabajadorLogado() { return _IDTrabajadorLogado; }
    }
}
