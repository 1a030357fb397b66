using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Shared;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaAlarmas
{
    /// <summary>
    /// Splits an alarm list into messages of at most MAX_NUM_ALARMAS alarms for one IP.
    /// </summary>
    public class MensajeListaAlarmas : MensajeAEnviar
    {
        /// <summary>
		/// Número maximo de entradas en el vector List del mensaje.
		/// en caso de superar este número enviariamos varios mensajes
		/// </summary>
		private const int MAX_NUM_ALARMAS = 10;

        #region Atributos
        private string IP { get; }
        /// <summary>
        /// Source list; only its Alarms are read, and it is never modified here.
        /// </summary>
        private global::Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaAlarmas.ListaAlarmas ListaAlarmas { get; }
        #endregion

        public override List<string> Mensaje
        {
            get
            {
                //Rellenamos el mensaje
                List<ListaAlarmas> listaAlarmas = new List<ListaAlarmas>(); // al menos siempre añadimos un mensaje aunque no haya ninguna alarma
                ListaAlarmas listaAlarmasMensaje = new ListaAlarmas(); // Este es nuestro mensaje
                List<string> mensajesRet = new List<string>(); // lista de strings donde envolver en XML cada uno de los mensajes

                foreach (PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.GestionAvisos.AlarmaParaTerminal alarma in ListaAlarmas.Alarmas)
                {
                    // The batch is closed only when another alarm arrives, so exactly 10 alarms
                    // give a single message.
                    if (listaAlarmasMensaje.Alarmas.Count == MAX_NUM_ALARMAS)
                    {
                        listaAlarmasMensaje.FinTransmision = 0;
                        // Every batch carries the IP, not only the first one.
                        listaAlarmasMensaje.IP = IP;
                        listaAlarmas.Add(listaAlarmasMensaje); // añadimos el mensaje a lista
                        listaAlarmasMensaje = new ListaAlarmas(); // Creamos un mensaje vacio
                    }

                    listaAlarmasMensaje.Alarmas.Add(alarma);
                }

                // The last batch is always sent, even with no alarms, as one empty list with
                // FinTransmision 1. Example: 25 alarms give batches of 10, 10 and 5 with flags 0,
                // 0, 1.
                listaAlarmasMensaje.FinTransmision = 1;
                listaAlarmasMensaje.IP = IP;
                listaAlarmas.Add(listaAlarmasMensaje);

                foreach (ListaAlarmas mensaje in listaAlarmas)
                {
                    mensajesRet.Add(mensaje.Serializar());
                }

                return mensajesRet;
            }
        }

        #region Constructors
        public MensajeListaAlarmas(string ip, ListaAlarmas lista)
        {
            this.IP = ip;
            this.ListaAlarmas = lista;
        }
        #endregion
    }
}
