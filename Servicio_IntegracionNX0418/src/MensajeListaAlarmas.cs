/*
 * Splits the pending alarms for one IP into serialized messages of at most 20 alarms each, so the
 * list goes out in several pieces with the last one marked as the end.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX0418
{
    public class MensajeListaAlarmas : MensajeNX0418Enviar
    {
        private int MAX_NUM_ALARMAS = 20;
        private string IP { get; set; }
        private AlarmasPendientes ListaAlarmas { get; set; }

        /// <summary>
        /// Rebuilt on every read. A chunk closes only when another alarm arrives: 45 alarms give
        /// chunks of 20, 20 and 5 with FinTransmision 0, 0, 1. 40 alarms give 20 and 20, ending
        /// with 1. An empty list still gives one empty chunk marked 1.
        /// </summary>
        public override List<string> Mensaje
        {
            get
            {
                // Dividimos la lista en las subpartes que se van a enviar
                // MAX_NUM_ALARMAS como mucho
                List<AlarmasPendientes> lista = new List<AlarmasPendientes>();
                AlarmasPendientes alarmasPendientes = new AlarmasPendientes();
                foreach (AlarmasPendientes.Alarma alarma in ListaAlarmas.Alarmas)
                {
                    if (alarmasPendientes.Alarmas.Count == MAX_NUM_ALARMAS)
                    {
                        alarmasPendientes.FinTransmision = 0;
                        alarmasPendientes.IP = IP;
                        lista.Add(alarmasPendientes);
                        alarmasPendientes = new AlarmasPendientes();
                    }
                    alarmasPendientes.Alarmas.Add(alarma);
                }
                alarmasPendientes.FinTransmision = 1;
                alarmasPendientes.IP = IP;
                lista.Add(alarmasPendientes);

                // Serializamos la lista
                List<string> salida = new List<string>();
                foreach (AlarmasPendientes alarmasPendientesSalida in lista)
                {
                    salida.Add(alarmasPendientesSalida.Serializar());
                }
                return salida;
            }
        }

        public MensajeListaAlarmas(string ip, AlarmasPendientes lista)
        {
            this.IP = ip;
            this.ListaAlarmas = lista;
        }
    }
}
