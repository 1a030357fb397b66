/*
 * Wraps a list of presences for sending. The constructor converts each presence once. Mensaje
 * returns exactly one serialized LISTA_PRESENCIAS document holding all of them sorted by start
 * time, with no chunk size limit.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Presencias.Dominio;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaPresencias
{
    public class MensajeListaPresencias : MensajeAEnviar
    {
        private ListaPresencias ListaPresencias { get; }

        public MensajeListaPresencias(List<Presencia> lista)
        {
            ListaPresencias = new ListaPresencias();

            foreach (var presencia in lista)
            {
                ListaPresencias.AddPresencia(presencia);
            }
        }

        public override List<string> Mensaje
        {
            get
            {
                List<ListaPresencias> listaTotal = new List<ListaPresencias>();
                ListaPresencias listaEnviar = new ListaPresencias();
                // OrderBy sorts a copy for the output only, so the stored list keeps its insertion
                // order. Presences with equal TimeInicio stay in that order.
                foreach (var presencia in this.ListaPresencias.Presencias.OrderBy(x => x.TimeInicio))
                {                    
                    listaEnviar.Presencias.Add(presencia);                    
                }

                // Exactly one document is added, even when there are no presences, so the result
                // always has one element.
                listaTotal.Add(listaEnviar);

                List<string> mensajes = new List<string>();
                foreach (var lista in listaTotal)
                {
                    mensajes.Add(lista.Serializar());
                }
                return mensajes;
            }
        }
    }
}
