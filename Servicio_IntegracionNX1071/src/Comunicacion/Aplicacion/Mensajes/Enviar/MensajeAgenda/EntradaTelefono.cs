/*
 * One phone book row in message form, built from a TelefonoAgenda by Convert.
 */
using Servicio_IntegracionNX1071.AgendaTelefonica.Dominio;
using System;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAgenda
{
    public class EntradaTelefono
    {
        public string Nombre { get; set; }
        public string Telefono { get; set; }
        public int Favorito { get; set; }
        public uint MascaraTiposPer { get; set; }
        public int IdPaciente { get; set; }
        public int TipoContacto { get; set; }

        // Usa esto para convertir una entrada de la agenda telefónica en una entrada del mensaje de agenda
        public static EntradaTelefono Convert(TelefonoAgenda telefono)
        {
            // Favorito becomes 1 or 0 instead of a bool, and IdPaciente and TipoContacto are
            // always sent as 0. For example, a favourite entry with mask 3 becomes Favorito 1,
            // MascaraTiposPer 3, IdPaciente 0, TipoContacto 0.
            EntradaTelefono EntradaTelefono = new EntradaTelefono();

            EntradaTelefono.Nombre = telefono.Nombre;
            EntradaTelefono.Telefono = telefono.Telefono;
            EntradaTelefono.Favorito = telefono.Favorito ? 1 : 0;
            EntradaTelefono.MascaraTiposPer = telefono.MascaraTiposPersonal;
            EntradaTelefono.IdPaciente = 0;
            EntradaTelefono.TipoContacto = 0;

            return EntradaTelefono;
        }
    }
}
