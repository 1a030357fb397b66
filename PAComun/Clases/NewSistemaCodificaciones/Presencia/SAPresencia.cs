/*
 * Carries one staff presence between the coding logic and the IP-terminal protocol: identifiers,
 * worker type, terminal and network details, start and end data. Every end field is nullable, so
 * an open presence has none of them set.
 */
using System;
using BD;

namespace PAComun.Clases.NewSistemaCodificaciones.Presencia
{
    /// <summary>
    /// A presence of staff in a room: who (a worker, or anonymous by button type), on which terminal, from when to when.
    /// </summary>
    public partial class SAPresencia
    {
        /// <summary>
        /// PresenciaParaTerminal sends Accion as this enum's number, so inserting or reordering
        /// members changes what devices receive. ConfirmacionIdentidad is 0 and ActualizarPresencia
        /// is 4.
        /// </summary>
        public enum TipoPresencia
        {
            ConfirmacionIdentidad,
            FinConfirmacionIdentidad,
            NuevaPresencia,
            BajaPresencia,
            ActualizarPresencia
        }

        public enum TipoIdentificacion
        {
            Anonimo,
            Tarjeta,
            Pin
        }

        public int ID { get; set; }

        public Guid UUIDInternoPresencia { get; set; }

        public TipoPresencia Accion { get; set; }

        public int IdTrabajador { get; set; }

        public int IdTerminal { get; set; }

        public int IDTipoTerminal { get; set; }

        public string Extension { get; set; }

        public string IP { get; set; }

        public bool Online { get; set; }

        public SBA_TipoTrabajador.EnumTipoSistema TipoTrabajador { get; set; }

        public DateTime FechaInicio { get; set; }

        public DateTime? FechaFin { get; set; }

        public int IdRecursoInicio { get; set; }

        public int? IdRecursoFin { get; set; }

        public int IdZonaInicio { get; set; }

        public int? IdZonaFin { get; set; }

        public TipoIdentificacion TipoIdentificacionInicio { get; set; }

        public TipoIdentificacion? TipoIdentificacionFin { get; set; }
    }
}
