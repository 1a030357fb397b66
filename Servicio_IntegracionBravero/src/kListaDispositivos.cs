/*
 * Keeps kDispositivo objects in the order they were added, and each periodic call invokes
 * OnActualizarEstado on every one in that order. Calling Add from inside that loop makes the List
 * enumerator throw.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionBravero
{
    class kListaDispositivos
        {
        List<kDispositivo>          contenido;
         
        public kListaDispositivos()
            {
            contenido = new List<kDispositivo>();
            }
    
        public void OnFuncionPeriodica()
            {
            foreach (kDispositivo x in contenido)
                {
                x.OnActualizarEstado();
                }
            }

        public void Add(kDispositivo dispositivo)
            {
            contenido.Add(dispositivo);
            }
        }
}
