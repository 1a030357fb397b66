/*
 * An agenda entry: client, name, phone, favourite flag, contact type and a bitmask of staff types
 * it applies to. The staff mask is built by OR-ing TipoPersonal flags, and negative staff ids can
 * be mapped to a flag first. Two equality checks exist, one including the client id and one
 * ignoring it. ItemAgendaProgramada has the same shape and is compared through the same rules.
 */
namespace NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.Agendas
{
	public class ItemAgendaConfigurada
	{
        /// <summary>
        /// Each value is its own bit, so several can be held together in MascaraPersonal.
        /// </summary>
        public enum TipoPersonal
        {
            Enfermera = 0x0002,
            Limpieza = 0x0004,
            Medico = 0x0008,
            Mantenimiento = 0x0010,
            Auxiliar = 0x0020
        }

        public enum EnumTipoContacto
        {
            ContactoPersonal = 0x01,
            TelefonoCentro = 0x02,
        }

        public int IdCliente { get; set; }
        public string Nombre { get; set; }
        public int IdTelefono { get; set; }
        public string Telefono { get; set; }
        public bool Favorito { get; set; }

        private int _MascaraPersonal = 0;
        public int MascaraPersonal 
        {
            get
            {
                return _MascaraPersonal;
            }
            set
            {
                _MascaraPersonal = value;
            }
        }
        /// <summary>
        /// Adds a bit and never removes one: Enfermera then Medico gives 0x0002 | 0x0008 = 0x000A.
        /// To clear bits, assign MascaraPersonal directly.
        /// </summary>
        public void SetTipoPersonal(TipoPersonal tipoPersonal)
        {
            _MascaraPersonal |= (int)tipoPersonal;
        }

        /// <summary>
        /// Maps -1, -2, -3 and -4 to a flag; any other id, positive ones included, gives Enfermera.
        /// Auxiliar is never returned, and the mask is not changed.
        /// </summary>
        public TipoPersonal TransformarTipoPersonal(int idTipoPersonal)
        {
            switch(idTipoPersonal)
            {
                case -1: return TipoPersonal.Enfermera;
                case -2: return TipoPersonal.Medico;
                case -3: return TipoPersonal.Limpieza;
                case -4: return TipoPersonal.Mantenimiento;
                default: return TipoPersonal.Enfermera;
            }
        }

        public EnumTipoContacto TipoContacto { get; set; }

        /// <summary>
        /// IdTelefono and TipoContacto are not compared. The argument must not be null.
        /// </summary>
        public bool EsIgual(ItemAgendaConfigurada itemAgenda)
        {
            return
                (IdCliente == itemAgenda.IdCliente)&&
                (Nombre == itemAgenda.Nombre)&&
                (Telefono == itemAgenda.Telefono)&&
                (MascaraPersonal == itemAgenda.MascaraPersonal)&&
                (Favorito == itemAgenda.Favorito);
        }

        /// <summary>
        /// Same fields as EsIgual except IdCliente, so one name and phone held under two clients
        /// counts as the same entry.
        /// </summary>
        public bool EsMismaEntradaEnAgenda(ItemAgendaConfigurada itemAgenda)
        {
            bool retVal = true;

            retVal = retVal &&
                (Nombre == itemAgenda.Nombre) &&
                (Telefono == itemAgenda.Telefono) &&
                (MascaraPersonal == itemAgenda.MascaraPersonal) && 
                (Favorito == itemAgenda.Favorito);

            return retVal;
        }

        /// <summary>
        /// The upcast selects the ItemAgendaConfigurada overload, so programmed items use the same
        /// comparison.
        /// </summary>
        public bool EsIgual(ItemAgendaProgramada itemAgenda)
        {
            return EsIgual((ItemAgendaConfigurada)itemAgenda);
        }
	}

    /// <summary>
    /// Adds no members; it only gives programmed entries their own type.
    /// </summary>
    public class ItemAgendaProgramada : ItemAgendaConfigurada
    {
    }
}
