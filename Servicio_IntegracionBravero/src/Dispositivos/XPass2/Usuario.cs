/*
 * Describes a device user: card, PIN, validity dates, authentication mode and the action to apply.
 */
using System;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2
{
    public class Usuario
    {
        public enum ModoAutenticacion
        {
            Tarjeta,
            Tarteta_Pin
        }

        public enum TipoAccion
        {
            NADA,
            INSERTAR,
            MODIFICAR,
            ELIMINAR
        }

        public uint Identificador { get; set; }
        public uint IdBaseDatos { get; set; }

        public DateTime FechaAlta { get; set; }
        public DateTime FechaBaja { get; set; }
        public string Tarjeta { get; set; }
        public string PIN { get; set; }
        public ModoAutenticacion ModoIdentificacion { get; set; }

        public TipoAccion Accion { get; set; }

        /// <summary>
        /// Users are equal when both validity dates match by calendar day, with time ignored, and
        /// the cards match ignoring case. PIN, mode and ids are not compared. A null Tarjeta on
        /// either side throws.
        /// </summary>
        public bool EsIgual(Usuario otroUsuario)
        {
            if (FechaAlta.Date != otroUsuario.FechaAlta.Date)
            {
                return false;
            }

            if (FechaBaja.Date != otroUsuario.FechaBaja.Date)
            {
                return false;
            }

            if (Tarjeta.ToLower() != otroUsuario.Tarjeta.ToLower())
            {
                return false;
            }

            return true;
        }
    }
}
