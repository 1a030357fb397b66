/*
 * One agenda entry; AgendaPersistenceSQL sets MascaraTiposPersonal as a bit mask that depends on
 * which agenda the entry came from.
 */
namespace Servicio_IntegracionNX1071.AgendaTelefonica.Dominio
{
    public class TelefonoAgenda
    {
        public string Nombre { get; set; }

        public string Telefono { get; set; }

        public bool Favorito { get; set; }

        public uint MascaraTiposPersonal { get; set; }
    }
}
