/*
 * Base type for every message a console sends to the server, plus the factory that turns a parsed
 * XML document into the matching subclass. CrearMensaje reads the name of the root element and
 * compares it, case-sensitively, against a fixed set of command names. Types whose command carries
 * data get the XmlDocument to read it, the rest are built empty. Callers then run ProcesarMensaje
 * with the console and the service interfaces, and each subclass decides what to log or send back.
 */
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes
{
    /// <summary>
    /// Un mensaje recibido por el servidor desde la consola
    /// </summary>
    public abstract class MensajeRecibido : PGObjetoSerializableXML
    {
        protected MensajeRecibido() { }

        /// <summary>
        /// Implementations in this document use consola to reply through EnviarMensaje or to tag
        /// log entries with its IP and MAC, and repoServicio for repositories and loggers.
        /// </summary>
        public abstract void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio);

        #region Auxiliar

        private static string GetIDMensaje(XmlDocument mensaje)
        {
            // Requires a document with a root element; the command id is the element name itself,
            // not an attribute, so a root element named PING yields PING.
            return mensaje.DocumentElement.Name;
        }

        #endregion

        #region Fábrica

        public static MensajeRecibido CrearMensaje(XmlDocument xml)
        {
            MensajeRecibido resultado;

            var tipoMensaje = GetIDMensaje(xml);

            // An empty id and any unmatched name both end in MensajeDesconocido, which keeps the
            // xml; for example a root named ping in lower case does not match PING and lands in
            // the final else.
            if (string.IsNullOrEmpty(tipoMensaje))
                resultado = new MensajeDesconocido(xml);

            else if (tipoMensaje == "PING")
                resultado = new MensajePingRecibido();

            else if (tipoMensaje == "INFO_CONSOLA")
                resultado = new MensajeInfoConsola(xml);

            else if (tipoMensaje == "GET_CONEXIONES")
                resultado = new MensajeGetConexiones();
            
            else if (tipoMensaje == "GET_PERSONAL")
                resultado = new MensajeGetPersonal();
            
            else if (tipoMensaje == "GET_PACIENTES")
                resultado = new MensajeGetPacientes(xml);
            
            else if (tipoMensaje == "GET_MOTIVOS_CODIFICACION")
                resultado = new MensajeGetMotivosCodificacion();

            else if (tipoMensaje == "INICIO_SESION_CONSOLA")
                resultado = new MensajeInicioSesion(xml);

            else if (tipoMensaje == "FIN_SESION_CONSOLA")
                resultado = new MensajeFinSesion();

            else if (tipoMensaje == "CODIFICAR_ALARMA")
                resultado = new MensajeCodificarAlarma(xml);

            else if (tipoMensaje == "CODIFICAR_TAREA")
                resultado = new MensajeCodificarTarea(xml);

            else if (tipoMensaje == "GET_LISTA_ALARMAS")
                resultado = new MensajeGetListaAlarmas(xml);

            else if (tipoMensaje == "GET_LISTA_TAREAS")
                resultado = new MensajeGetListaTareas(xml);

            else if (tipoMensaje == "GET_IMAGENES")
                resultado = new MensajeGetHashImagenesSistema();

            else if (tipoMensaje == "GET_IMAGEN")
                resultado = new MensajeGetImagenSistema(xml);

            else if (tipoMensaje == "GET_IMAGENES_MOTIVO")
                resultado = new MensajeGetHashImagenesMotivos();

            else if (tipoMensaje == "GET_IMAGEN_MOTIVO")
                resultado = new MensajeGetImagenMotivo(xml);

            else if (tipoMensaje == "GET_IMAGENES_PACIENTE")
                resultado = new MensajeGetHashImagenesPacientes();

            else if (tipoMensaje == "GET_IMAGEN_PACIENTE")
                resultado = new MensajeGetImagenPaciente(xml);

            else if (tipoMensaje == "GET_IMAGENES_PERSONAL")
                resultado = new MensajeGetHashImagenesEmpleados();

            else if (tipoMensaje == "GET_IMAGEN_PERSONAL")
                resultado = new MensajeGetImagenEmpleado(xml);

            else if (tipoMensaje == "GET_LISTA_PRESENCIAS")
                resultado = new MensajeGetListaPresencias(xml);

            else if (tipoMensaje == "GET_CONFIG_AGENDA")
                resultado = new MensajeGetAgenda();

            else if (tipoMensaje == "FIN_SECUENCIA_CONFIGURACION")
                resultado = new MensajeFinSecuenciaConfiguracion();

            else
                resultado = new MensajeDesconocido(xml);

            // Never null: every branch assigns a new instance.
            return resultado;
        }

        #endregion
    }
}
