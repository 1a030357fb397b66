/*
 * Handles an employee logging in on a console. The constructor parses IDEmpleado and leaves it
 * null when the element is missing or not numeric. ProcesarMensaje looks the employee up, logs
 * them in on the console, records them as the logged worker and sends their task list. If the
 * employee is unknown, the console is sent the current personnel list and image hashes instead. No
 * login is recorded in that case.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaEmpleados;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesEmpleados;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaTareas;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeInicioSesion : MensajeRecibido
    {
        /// <summary>
        /// Null marks a message without a usable employee ID; ProcesarMensaje stops early on it.
        /// </summary>
        public int? IDEmpleado { get; private set; } = null;
        public MensajeInicioSesion(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "IDEmpleado")
                {
                    try
                    {
                        IDEmpleado = Int32.Parse(node.InnerText);
                    }
                    catch
                    {
                        IDEmpleado = null;
                    }
                }
            }
        }

        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            if (IDEmpleado == null)
            {
                // Logged with empty IP and MAC rather than the console's; nothing is sent back.
                repoServicio.LogEventos.MensajeError("", "", $"Error procesando el mensaje de inicio de sesión", "0x000F22");
                return;
            }

            try
            {
                Empleado empleado = repoServicio.RepoEmpleados.Get((int)IDEmpleado);
                consola.Login(empleado.ID, empleado.Nombre);
                repoServicio.LogConsolas.ActualizarTrabajadorLogado(consola.IDRecurso, empleado.Nombre);

                // The task list is sent only after the login and the logged-worker record succeed.
                ActualizarListaDeTareas(consola, (int)IDEmpleado, repoServicio);
            }
            catch (ExceptionEmpleadoNotFound)
            {
                // Instead of a login, the console receives the full personnel list and image
                // hashes. Exceptions thrown inside this handler are not caught by the general
                // handler below and propagate to the caller.
                MensajeListaEmpleados mensajeActualizarEmpleados = new MensajeListaEmpleados(repoServicio.RepoEmpleados, repoServicio.RepoTipoEmpleados);
                MensajeListaHashImagenesEmpleados mensajeActualizarHashImagenesEmpleados = new MensajeListaHashImagenesEmpleados(repoServicio);

                consola.EnviarMensaje(mensajeActualizarEmpleados);
                consola.EnviarMensaje(mensajeActualizarHashImagenesEmpleados);
            }
            catch (Exception e)
            {
                // Catches failures from the employee lookup, the login, the record update and the
                // task list send, and logs them with the console's address.
                repoServicio.LogEventos.MensajeExcepcion(consola.DireccionIP, consola.DireccionMAC, $"Error procesando el mensaje de login del trabajador con ID {IDEmpleado}", "0x001211", e);
            }
        }

        /// <summary>
        /// Reads IDEmpleado.Value rather than the idEmpleado parameter. Both hold the same number,
        /// since the only caller passes (int)IDEmpleado after the null check.
        /// </summary>
        private void ActualizarListaDeTareas(Consola consola, int idEmpleado, InterfacesServicio repoServicio)
        {
            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, $"Actualizando las tareas pendientes para el trabajador con ID {IDEmpleado.Value}", "0x029E74");

            List<Task> tareas = repoServicio.RepoAvisos.GetAllTasks(IDEmpleado.Value);
            MensajeListaTareas mensaje = new MensajeListaTareas(IDEmpleado.Value, tareas, repoServicio.RepoTerminales);
            consola.EnviarMensaje(mensaje);

            repoServicio.LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, $"La lista de tareas del trabajador con ID {IDEmpleado.Value} se ha actualizado en la consola", "0x029F75");
        }
    }
}
