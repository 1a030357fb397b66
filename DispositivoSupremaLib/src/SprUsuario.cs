namespace DispositivoSupremaLib
{
    using System;

    /// <summary>
    /// Información de un usuario
    /// </summary>
    public class SprUsuario
    {
        public enum TipoAccion
        {
            NADA        = 0,
            INSERTAR    = 1, 
            MODIFICAR   = 2, 
            ELIMINAR    = 3
        }

        /// <summary>
        /// El identificador del usuario
        /// </summary>
        public UInt32 Identificador { get; set; }
        /// <summary>
        /// El indentificador del usuario en la base datos
        /// </summary>
        public UInt32 IdBaseDatos { get; set; }

        private DateTime _FechaAlta;
        /// <summary>
        /// Fecha de listado del usuario (de alta)
        /// </summary>
        public DateTime FechaAlta
        {
            get
            {
                return _FechaAlta;
            }

            set
            {
                _FechaAlta = value;
            }
        }


        private DateTime _FechaBaja;
        /// <summary>
        /// Fecha que lista el usuario (de baja)
        /// </summary>
        public DateTime FechaBaja
        {
            get
            {
                return _FechaBaja;
            }

            set
            {
                _FechaBaja = value;
            }
        }


        private string _Tarjeta;
        /// <summary>
        /// La tarjeta del usuario
        /// Son 10 caracteres hexadecimal: 2 caracteres del tipo de tarjeta + 8 caracteres de número de serie
        /// </summary>
        public string Tarjeta
        {
            get
            {
                return _Tarjeta;
            }
            set
            {
                _Tarjeta = value;
            }
        }


        /// <summary>
        /// Pone la tarjeta
        /// </summary>
        public void SetTarjeta(byte idFabricante, UInt32 idTarjeta)
        {
            // Example: manufacturer 0x1A and card 255 give "1A000000FF", always 2 + 8 uppercase
            // hex digits.
            _Tarjeta = string.Format("{0}{1}", idFabricante.ToString("X2"), idTarjeta.ToString("X8"));
        }

        /// <summary>
        /// Establece la fecha de alta
        /// </summary>
        public void SetFechaAlta(UInt32 fecha)
        {
            // The value is read as seconds from 1970-01-01; the DateTime has Kind Unspecified,
            // with no time-zone conversion.
            _FechaAlta = new System.DateTime(1970, 1, 1);
            _FechaAlta = _FechaAlta.AddSeconds(fecha);
        }


        /// <summary>
        /// Establece la fecha de baja
        /// </summary>
        public void SetFechaBaja(UInt32 fecha)
        {
            _FechaBaja = new System.DateTime(1970, 1, 1);
            _FechaBaja = _FechaBaja.AddSeconds(fecha);
        }


        private UInt32 _IdGrupo;
        public TipoAccion Accion { get; set; }
        /// <summary>
        /// Identificador del grupo
        /// </summary>
        public UInt32 IdGrupo
        {
            get
            {
                return _IdGrupo;
            }
            set
            {
                // Only the low 8 bits are kept, so 256 is stored as 0 and 300 as 44.
                _IdGrupo = 255 & value;
            }
        }

        public UInt32 IdGrupoBD { get; set; }

        /// <summary>
        /// Compara el usuario con el usuario recibido
        /// </summary>
        public bool EsIgual(SprUsuario usuario)
        {
            // Only the date part counts, so a time-of-day difference alone does not make a user
            // differ.
            if (FechaAlta.Date != usuario.FechaAlta.Date)
            {
                return false;
            }
            if (FechaBaja.Date != usuario.FechaBaja.Date)
            {
                return false;
            }
            // The case-insensitive compare matches "1a00000000" with "1A00000000"; a null Tarjeta
            // on this user throws NullReferenceException.
            if (Tarjeta.ToLower() != usuario.Tarjeta.ToLower())
            {
                return false;
            }
            if (IdGrupo != usuario.IdGrupo)
            {
                return false;
            }

            return true;
        }
    }
}
