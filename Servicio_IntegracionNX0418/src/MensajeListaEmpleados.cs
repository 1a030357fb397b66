/*
 * Serializes the employee list in pieces of at most 10 employees. Every piece but the last gets
 * FinTransmision 0, and the last gets 1.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX0418
{
    public class MensajeListaEmpleados : MensajeNX0418Enviar
    {
        private int MAX_NUM_EMPLEADOS = 10;
        private Empleados _ListaEmpleados;

        /// <summary>
        /// Computed on each read, and a new piece starts only when one more employee remains. So 25
        /// employees give 10, 10 and 5, exactly 20 give two full pieces, and none give a single
        /// empty piece with FinTransmision 1.
        /// </summary>
        public override List<string> Mensaje
        {
            get
            {
                // Dividimos la lista en las subpartes que se van a enviar
                // MAX_NUM_EMPLEADOS como mucho
                List<Empleados> lista = new List<Empleados>();
                Empleados empleados = new Empleados();
                foreach(Empleados.Empleado empleado in _ListaEmpleados.ListaEmpleados)
                {
                    if (empleados.ListaEmpleados.Count == MAX_NUM_EMPLEADOS)
                    {
                        empleados.FinTransmision = 0;
                        lista.Add(empleados);
                        empleados = new Empleados();
                    }
                    empleados.ListaEmpleados.Add(empleado);
                }
                empleados.FinTransmision = 1;
                lista.Add(empleados);

                // Serializamos la lista
                List<string> salida = new List<string>();
                foreach(Empleados empleadosSalida in lista)
                {
                    salida.Add(empleadosSalida.Serializar());
                }
                return salida;
            }
        }

        public MensajeListaEmpleados(Empleados lista)
        {
            _ListaEmpleados = lista;
        }
    }
}
