/*
 * Builds the matching received-message object from an incoming XML document by looking only at its
 * root element name. Every concrete request type is created here, and any name not listed becomes
 * a MensajeDesconocido holding the raw text.
 */
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public abstract class MensajeNX0418Recibido : MensajesNX0418
    {
        static private string GetIDMensaje(XmlDocument mensaje)
        {
            // Name is the qualified name, so a root with a namespace prefix matches none of the
            // cases below.
            return mensaje.DocumentElement.Name;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Exceptions thrown by a type's constructor, such as
        /// int.Parse in MensajeCodificarAlarma, reach the caller, while MensajeInicioSesion and
        /// MensajeInfoConsola catch their own parse errors.
        /// </summary>
        static public MensajeNX0418Recibido CrearMensaje(XmlDocument xml)
        {
            MensajeNX0418Recibido mensajeRecibido;
            string id = GetIDMensaje(xml);
            if (string.IsNullOrEmpty(id))
                mensajeRecibido = new MensajeDesconocido(xml);
            else if (id == "INFO_CONSOLA")
                mensajeRecibido = new MensajeInfoConsola(xml);
            else if (id == "PING")
                mensajeRecibido = new MensajePingRecibido();
            else if (id == "GET_CONEXIONES")
                mensajeRecibido = new MensajeGetConexiones();
            else if (id == "GET_PERSONAL")
                mensajeRecibido = new MensajeGetPersonal();
            else if (id == "GET_PACIENTES")
                mensajeRecibido = new MensajeGetPacientes(xml);
            else if (id == "GET_MOTIVOS_CODIFICACION")
                mensajeRecibido = new MensajeGetMotivosCodificacion();
            else if (id == "INICIO_SESION_CONSOLA")
                mensajeRecibido = new MensajeInicioSesion(xml);
            else if (id == "FIN_SESION_CONSOLA")
                mensajeRecibido = new MensajeFinSesion();
            else if (id == "CODIFICAR_ALARMA")
                mensajeRecibido = new MensajeCodificarAlarma(xml);
            else if(id == "CODIFICAR_TAREA")
                mensajeRecibido = new MensajeCodificarTarea(xml);
            else if(id == "GET_LISTA_ALARMAS")
                mensajeRecibido = new MensajeGetListaAlarmas(xml);
            else if (id == "GET_LISTA_TAREAS")
                mensajeRecibido = new MensajeGetListaTareas(xml);
            else mensajeRecibido = new MensajeDesconocido(xml);
            return mensajeRecibido;
        }
    }
}
