/*
 * Events that queue, query and cancel terminal jobs over the telephony service, plus the replies
 * that report each job's state. The jobs are parameter teleprogramming (with remote reading),
 * firmware updates, data-flash updates and peripheral firmware updates. Requests name their
 * terminals by ID. Replies carry an optional Referencia and one state row per terminal, all using
 * the EstadoTeleprogramacion enum. Action events create their lists empty, while the state queries
 * leave theirs null until the sender fills them.
 */
using System;
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioTelefonia
{
    /// <summary>State of a teleprogramming, firmware or data-flash job (the other spellings name the same states).</summary>
    public enum EstadoTeleprogramacion
    {
        /// <summary>
        /// Only six distinct values exist: PARADO 0, ESPERANDO 1, PROGRAMANDO 2, TERMINADO 3, ERROR
        /// 4 and NOSOPORTADO 5. Every other name is an alias, so a state of ERROROK also equals
        /// Cancelada and Corrupta. A switch can hold only one case label for each of these values.
        /// </summary>
        PARADO,
        Pendiente = PARADO,
        PENDIENTE = PARADO,
        SinTeleprogramar = PARADO,
        NOTELEPROGRAMADO = PARADO,
        ESPERANDO,
        EsperandoTelefonear = ESPERANDO,
        Reintento = ESPERANDO,
        PROGRAMANDO,
        PROCESANDO = PROGRAMANDO,
        ENPROCESO = PROGRAMANDO,
        EN_CURSO = PROGRAMANDO,
        Comenzando = PROGRAMANDO,
        Telefonando = PROGRAMANDO,
        Transmision = PROGRAMANDO,
        Enviando = PROGRAMANDO,
        TERMINADO,
        Correcto = TERMINADO,
        CORRECTA = TERMINADO,
        OK = TERMINADO,
        COMPLETADO = TERMINADO,
        Completada = TERMINADO,
        Finalizada = TERMINADO,
        FinalizadaOK = TERMINADO,
        Terminada = TERMINADO,
        Actualizado = TERMINADO,
        OKESPERANDOREINICIO = TERMINADO,
        ERROR,
        Error = ERROR,
        Erronea = ERROR,
        FALLO = ERROR,
        Fallida = ERROR,
        FinalizadaKO = ERROR,
        FinalizadaError = ERROR,
        ERRORDURANTE = ERROR,
        ERROROK = ERROR,
        PreparadoYError = ERROR,
        Corrupta = ERROR,
        Cancelada = ERROR,
        NO_EXISTE_FICHERO = ERROR,
        /// <summary>
        /// NOSOPORTADO follows the ERROR aliases and so takes the next number, 5.
        /// </summary>
        NOSOPORTADO
    }

    /// <summary>Programs parameters of a terminal.</summary>
    [Serializable]
    public class TeleprogramarParametros : PGEvento
    {
        [Serializable]
        public class ParametroTeleprogramacion
        {
            /// <summary>
            /// Each entry sets the parameter IDParametro to Valor, which is kept as text.
            /// </summary>
            public int IDParametro { get; set; }
            public string Valor { get; set; }
        }

        public int IDTerminal { get; set; }
        public List<ParametroTeleprogramacion> ListaParametros { get; set; } = new List<ParametroTeleprogramacion>();
    }

    /// <summary>Reads parameters of a terminal.</summary>
    [Serializable]
    public class TeleleerParametros : PGEvento
    {
        /// <summary>
        /// Shares its name with TeleprogramarParametros.ParametroTeleprogramacion but is a separate
        /// type with no Valor, carrying only the parameter ID.
        /// </summary>
        [Serializable]
        public class ParametroTeleprogramacion
        {
            public int IDParametro { get; set; }
        }

        public int IDTerminal { get; set; }
        public List<ParametroTeleprogramacion> ListaParametros { get; set; } = new List<ParametroTeleprogramacion>();
    }

    [Serializable]
    public class ConsultarEstadoTeleprogramacion : PGEvento
    {
        /// <summary>
        /// Not initialised, so it is null unless the sender sets it; the same holds for the other
        /// state queries below.
        /// </summary>
        public List<int> Terminales { get; set; }
    }

    [Serializable]
    public class RespuestaEstadoProgramacion : PGEvento
    {
        [Serializable]
        public class EstadoTeleprogramacionTerminal
        {
            public int IDTerminal { get; set; }
            /// <summary>
            /// IDParametro ties the row to one parameter of the terminal, so the same IDTerminal
            /// can appear in several rows.
            /// </summary>
            public int IDParametro { get; set; }
            public EstadoTeleprogramacion Estado { get; set; }
            public string Descripcion { get; set; }
            public string Valor { get; set; }
            public bool EsManual { get; set; }
        }

        /// <summary>
        /// Nullable, so a reply may carry no Referencia; the same holds for the other state
        /// replies.
        /// </summary>
        public Guid? Referencia { get; set; }
        public List<EstadoTeleprogramacionTerminal> EstadoTeleprogramaciones { get; set; }
    }

    [Serializable]
    public class EliminarTeleprogramacion : PGEvento
    {
        /// <summary>
        /// IDTeleprogs holds nullable IDs next to the terminal list; both lists start empty.
        /// </summary>
        public List<int?> IDTeleprogs { get; set; } = new List<int?>();
        public List<int> IDTerminales { get; set; } = new List<int>();
    }

    /// <summary>Updates the firmware of terminals.</summary>
    [Serializable]
    public class ActualizarFirmware : PGEvento
    {
        public List<int> IDTerminales { get; set; } = new List<int>();
    }

    [Serializable]
    public class ActualizarDataFlash : PGEvento
    {
        public List<int> IDTerminales { get; set; } = new List<int>();
    }

    [Serializable]
    public class ActualizarFirmwarePeriferico : PGEvento
    {
        public List<int> IDTerminales { get; set; } = new List<int>();
        /// <summary>
        /// One peripheral type applies to every terminal in the list.
        /// </summary>
        public int IDTipoPeriferico { get; set; }
    }

    [Serializable]
    public class ConsultarEstadoFirmware : PGEvento
    {
        public List<int> IDTerminales { get; set; }
    }

    [Serializable]
    public class ConsultarEstadoDataFlash : PGEvento
    {
        public List<int> IDTerminales { get; set; }
    }

    [Serializable]
    public class ConsultarEstadoFirmwarePeriferico : PGEvento
    {
        public List<int> IDTerminales { get; set; }
    }

    [Serializable]
    public class RespuestaEstadoFirmware : PGEvento
    {
        [Serializable]
        public class EstadoFirmware
        {
            public int IDTerminal { get; set; }
            public EstadoTeleprogramacion Estado { get; set; }
            /// <summary>
            /// Porcentaje is a plain int; no range is enforced here, nor in the other state rows.
            /// </summary>
            public int Porcentaje { get; set; }
        }

        public Guid? Referencia { get; set; }
        public List<EstadoFirmware> ListaEstadoFirmware { get; set; }
    }

    [Serializable]
    public class RespuestaEstadoDataFlash : PGEvento
    {
        [Serializable]
        public class EstadoDataFlash
        {
            public int IDTerminal { get; set; }
            public EstadoTeleprogramacion Estado { get; set; }
            public int Porcentaje { get; set; }
        }

        public Guid? Referencia { get; set; }
        public List<EstadoDataFlash> ListaEstadoDataFlash { get; set; }
    }

    [Serializable]
    public class RespuestaEstadoFirmwarePeriferico : PGEvento
    {
        [Serializable]
        public class EstadoFirmwarePeriferico
        {
            public int IDTerminal { get; set; }
            public int IDTipoPeriferico { get; set; }
            public EstadoTeleprogramacion Estado { get; set; }
            public int Porcentaje { get; set; }
        }

        public Guid? Referencia { get; set; }
        /// <summary>
        /// Named like RespuestaEstadoFirmware's list, but it holds EstadoFirmwarePeriferico rows,
        /// which add IDTipoPeriferico.
        /// </summary>
        public List<EstadoFirmwarePeriferico> ListaEstadoFirmware { get; set; }
    }

    [Serializable]
    public class EliminarActualizacionFirmware : PGEvento
    {
        public List<int> IDTerminales { get; set; } = new List<int>();
    }

    [Serializable]
    public class EliminarActualizacionDataFlash : PGEvento
    {
        public List<int> IDTerminales { get; set; } = new List<int>();
    }

    [Serializable]
    public class EliminarActualizacionFirmwarePeriferico : PGEvento
    {
        public List<int> IDTerminales { get; set; } = new List<int>();
    }
}

namespace PAComun.ServicioTelefonia
{
    /// <summary>A queued teleprogramming job (IDParametro of IDTerminal) was removed.</summary>
    [Serializable]
    public class RespuestaEliminarTeleprogramacion : PGEvento
    {
        public int IDTerminal { get; set; }
        /// <summary>
        /// The same terminal and parameter pair that identifies a row in
        /// RespuestaEstadoProgramacion.
        /// </summary>
        public int IDParametro { get; set; }
    }

    /// <summary>A queued firmware update of IDTerminal was removed.</summary>
    [Serializable]
    public class RespuestaEliminarActualizacionFirmware : PGEvento
    {
        public int IDTerminal { get; set; }
    }

    /// <summary>A queued data-flash update of IDTerminal was removed.</summary>
    [Serializable]
    public class RespuestaEliminarActualizacionDataFlash : PGEvento
    {
        public int IDTerminal { get; set; }
    }

    /// <summary>A queued peripheral firmware update (IDTipoPeriferico) of IDTerminal was removed.</summary>
    [Serializable]
    public class RespuestaEliminarActualizacionFirmwarePeriferico : PGEvento
    {
        public int IDTerminal { get; set; }
        /// <summary>
        /// Terminal and peripheral type together match one EstadoFirmwarePeriferico row.
        /// </summary>
        public int IDTipoPeriferico { get; set; }
    }
}
