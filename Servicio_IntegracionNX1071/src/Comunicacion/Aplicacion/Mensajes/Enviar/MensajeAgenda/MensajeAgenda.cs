/*
 * Converts the phone list once in the constructor. Each read of Mensaje then builds a fresh Agenda
 * from those entries and returns exactly one serialized string, with no splitting however many
 * entries there are and an empty ListaAgendas when there are none.
 */
using Servicio_IntegracionNX1071.AgendaTelefonica.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using System;
using System.Collections.Generic;
using System.Text;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAgenda
{
    public class MensajeAgenda : MensajeAEnviar
    {
        private List<EntradaTelefono> _ListaTelefonos = new List<EntradaTelefono>();

        public override List<string> Mensaje
        {
            get
            {
                Agenda MensajeSend = new Agenda();
                foreach(EntradaTelefono telefono in _ListaTelefonos)
                {
                    MensajeSend.ListaTelefonos.Add(telefono);
                }

                // Restates the constructor's default: the single message is always the end of
                // transmission.
                MensajeSend.FinTransmision = 1;

                List<string> mensajesRet = new List<string>();
                mensajesRet.Add(MensajeSend.Serializar());
                return mensajesRet;
            }
        }

        public MensajeAgenda(List<TelefonoAgenda> telefonos)
        {
            foreach(TelefonoAgenda telefono in telefonos)
            {
                _ListaTelefonos.Add(EntradaTelefono.Convert(telefono));
            }

        }
    }
}
