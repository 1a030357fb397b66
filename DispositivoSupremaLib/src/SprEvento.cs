using System;

namespace DispositivoSupremaLib
{
    /// <summary>
    /// Clase que contiene los datos de un evento 
    /// </summary>
    public class SprEvento
    {
        /// <summary>
        /// Backing field for Fecha; stays DateTime.MinValue until Fecha or SetFecha assigns it.
        /// </summary>
        private System.DateTime _Fecha;

        /// <summary>
        /// Identificador del usuario
        /// </summary>
        public uint? IdUsuario { get; set; } // IdPersona, coincide con field1 tabla access -> este id si está presente, identifica el usuario (de la tabla PERSONAS)
        /// <summary>
        /// Fecha del evento
        /// </summary>
        public System.DateTime Fecha { get { return _Fecha; } set { _Fecha = value; } }
        /// <summary>
        /// Establece la fecha del evento mediante la fecha representada en segundos
        /// </summary>
        /// <param name="fecha">número de segundos utilizados para el cálculo de la fecha del evento desde el 1 de enero de 1970</param>
        public void SetFecha(int fecha) // una vez parseado el evento, se invoca este método con la fecha en segundos
        {
            // se lanza el método con los segundos transcurridos desde el 1 de enero de 1970
            _Fecha = new System.DateTime(1970, 1, 1);
            // A negative value moves the date before 1970; the int range limits the result to
            // roughly 1901 through 2038.
            _Fecha = _Fecha.AddSeconds(fecha);
        }

        /// <summary>
        /// si se ha permitido el acceso
        /// </summary>
        public bool AccesoPermitido { get; set; } // AccessGranted, evento positivo si los datos cuadran
        /// <summary>
        /// Texto de la tarjeta
        /// </summary>
        public string Tarjeta { get; set; } // texto -> tarjeta de identificación

        // campos no necesarios
        /// <summary>
        /// si se ha utilizado la huella, al recibir el evento se almacenará en la base de datos, este dato no se almacena y es para indicar al sistema que el evento se ha registrado en la BD
        /// </summary>
        public bool Guardar { get; set; } // true, si se ha utilizado la huella, al recibir el evento se almacenará en la base de datos, este dato no se almacena y es para indicar al sistema que el evento se ha registrado en la BD
        /// <summary>
        /// Constructor del evento
        /// </summary>
        public SprEvento()
        {
            // A new event starts with user id 0 rather than null, so a null check on IdUsuario is
            // false unless null is set explicitly.
            IdUsuario = 0;
            Guardar = false;
        }
    }
}
