/*
 * Builds the personnel configuration sent to a console. The constructor reads every employee once,
 * looks up its type and expands it into InfoEmpleado entries, so later reads of Mensaje do not
 * touch the repositories again. Mensaje splits those entries into chunks of at most
 * MAX_NUM_EMPLEADOS and serializes each as a CONFIG_PERSONAL document. Every chunk except the last
 * has FinTransmision set to 0. An employee whose type has no mapping makes the constructor throw,
 * so no message is built.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.TipoDeTrabajador;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions;
using Servicio_IntegracionNX1071.TiposEmpleado.Dominio;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaEmpleados
{
    public class MensajeListaEmpleados : MensajeAEnviar
    {
        /// <summary>
        /// Largest number of entries written into one chunk.
        /// </summary>
        private const int MAX_NUM_EMPLEADOS = 10;
        private ListaEmpleados _ListaEmpleados;

        public MensajeListaEmpleados(IEmpleadoRepository repoEmpleados, ITipoEmpleadoRepository repoTiposEmpleado)
        {
            this._ListaEmpleados = new ListaEmpleados();

            List<InfoEmpleado> infoEmpleados = new List<InfoEmpleado>();
            foreach (var empleado in repoEmpleados.GetAll())
            {
                // The same Tipo value also selects the worker kind in ConvertTipoTrabajador, so it
                // must be valid for both.
                TipoEmpleado tipo = repoTiposEmpleado.Get(empleado.Tipo);
                infoEmpleados.AddRange(Convert(empleado, tipo));
            }

            _ListaEmpleados.Empleados = infoEmpleados.ToList();
        }

        public override List<string> Mensaje
        {
            get
            {
                List<ListaEmpleados> listaTotal = new List<ListaEmpleados>();
                ListaEmpleados listaEnviar = new ListaEmpleados();

                foreach (var empleado in _ListaEmpleados.Empleados)
                {
                    // The full chunk is closed only when another entry arrives, so no empty chunk
                    // is added at the end. With 25 entries, the chunks hold 10, 10 and 5 entries
                    // with FinTransmision 0, 0 and 1. With no entries, one empty chunk with
                    // FinTransmision 1 is sent.
                    if (listaEnviar.Empleados.Count == MAX_NUM_EMPLEADOS)
                    {
                        listaEnviar.FinTransmision = 0;
                        listaTotal.Add(listaEnviar);
                        listaEnviar = new ListaEmpleados();
                    }
                    listaEnviar.Empleados.Add(empleado);
                }
                listaEnviar.FinTransmision = 1;
                listaTotal.Add(listaEnviar);

                List<string> mensajes = new List<string>();
                foreach (var lista in listaTotal)
                {
                    mensajes.Add(lista.Serializar());
                }
                return mensajes;
            }
        }

        private List<InfoEmpleado> Convert(Empleado empleado, TipoEmpleado tipo)
        {
            List<InfoEmpleado> resultado = new List<InfoEmpleado>();
            int contTAGS = 0;

            // The do-while always yields at least one entry. An employee with no cards gets one
            // entry with an empty Tag. One with 3 cards gets 3 entries that differ only in Tag.
            do
            {
                var item = new InfoEmpleado();

                item.ID = empleado.ID;
                item.Nombre = empleado.Nombre;
                item.Tag = (empleado.Tarjetas.Count == 0) ? "" : empleado.Tarjetas[contTAGS];
                item.Tipo = ConvertTipoTrabajador(empleado);
                item.Pin = empleado.PIN;

                // Starts from the type's mask. The supervisor flags are added independently, so an
                // employee can carry both bits.
                uint permisos = tipo.Permisos;
                if (empleado.SupervisorLocal) permisos = TipoTrabajadorParaDispositivosIP.SetPermisoSupervisorLocal(permisos);
                if (empleado.SupervisorGlobal) permisos = TipoTrabajadorParaDispositivosIP.SetPermisoSupervisorGlobal(permisos);
                item.Permisos = permisos;

                item.Info = tipo.Info;
                item.Menus = tipo.Menus;
                item.Timeout = tipo.Timeout;
                item.PermisosCon = tipo.PermisosConsola;

                resultado.Add(item);
                contTAGS++;
            } while (contTAGS < empleado.Tarjetas.Count);
            return resultado;
        }

        /// <summary>
        /// Maps the stored employee type to the device protocol's worker type. An unmapped value
        /// throws ExceptionEmpleadoTypeUnknown, naming the employee.
        /// </summary>
        private int ConvertTipoTrabajador(Empleado empleado)
        {
            switch (empleado.Tipo)
            {
                case (int)EnumTiposEmpleado.ADMINISTRATIVO:
                    return (int)TipoTrabajador.ADMINISTRATIVO;
                case (int)EnumTiposEmpleado.COORDINATOR:
                    return (int)TipoTrabajador.COORDINATOR;
                case (int)EnumTiposEmpleado.SANITARIO:
                    return (int)TipoTrabajador.SANITARIO;
                case (int)EnumTiposEmpleado.SUPPLIER:
                    return (int)TipoTrabajador.SUPPLIER;
                default:
                    throw new ExceptionEmpleadoTypeUnknown(empleado.ID, empleado.Nombre, empleado.Tipo);
            }
        }
    }
}
