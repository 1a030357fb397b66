/*
 * Maps the tables of notice types, steps, actors and assignment types for LINQ to SQL, extends the
 * alarm and worker types with fixed enumerations, and adds the tables to the shared data context.
 * Notice types and their steps keep their settings as XML text in Configuracion, and
 * LeerConfiguracion turns that text into a settings object each time it is called. Steps belong to
 * a notice type through IDTipoAviso and are ordered by Orden.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using PAComun.SistemaAvisos;
using PGNucleo;

namespace BD
{
    /// <summary>A type of notice (notification, unit task, alarma...) and its settings (XML SAConfiguracionTipoAviso).</summary>
    [Table(Name = "dbo.SBA_TipoAvisos")]
    public partial class SBA_TipoAviso
    {
        /// <summary>
        /// Set by the caller on insert, because the database does not generate it.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }

        /// <summary>Finished alarms of this type are exported (part 016's ExportarAlarmaGaltevia).</summary>
        [Column]
        public bool ExportarDatos { get; set; }

        [Column]
        public string Configuracion { get; set; }

        /// <summary>
        /// Null or empty text gives default settings. Any other text is deserialized and cast, so
        /// the cast throws if the deserializer returns a different type. Each call reads
        /// Configuracion afresh and nothing here writes the object back, so changed settings must
        /// be serialized into Configuracion to be stored.
        /// </summary>
        public SAConfiguracionTipoAviso LeerConfiguracion()
        {
            return string.IsNullOrEmpty(Configuracion) ? new SAConfiguracionTipoAviso()
                : (SAConfiguracionTipoAviso)PGObjetoSerializableXML.Deserializar(typeof(SAConfiguracionTipoAviso), Configuracion);
        }
    }

    /// <summary>A step (action type) of a type of notice, in Orden; its settings are XML SAConfiguracionTipoAccion.</summary>
    [Table(Name = "dbo.SBA_TipoAccions")]
    public partial class SBA_TipoAccion
    {
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public int IDTipoAviso { get; set; }

        [Column]
        public int Orden { get; set; }

        [Column]
        public string Nombre { get; set; }

        [Column]
        public string Configuracion { get; set; }

        /// <summary>
        /// Follows the same rule as the notice type's reader: null or empty text gives default step
        /// settings, and other text is deserialized into SAConfiguracionTipoAccion.
        /// </summary>
        public SAConfiguracionTipoAccion LeerConfiguracion()
        {
            return string.IsNullOrEmpty(Configuracion) ? new SAConfiguracionTipoAccion()
                : (SAConfiguracionTipoAccion)PGObjetoSerializableXML.Deserializar(typeof(SAConfiguracionTipoAccion), Configuracion);
        }
    }

    /// <summary>A type of notice actor (SATipoActor).</summary>
    [Table(Name = "dbo.SBA_TipoActors")]
    public partial class SBA_TipoActor
    {
        /// <summary>
        /// Casting an int to this enumeration never throws, so a value outside 1 to 7 is caught
        /// only by a check such as Enum.IsDefined.
        /// </summary>
        public enum EnumTipoActor
        {
            Cliente = 1,
            Trabajador = 2,
            Recurso = 3,
            Zona = 4,
            GrupoTrabajador = 5,
            TodosTrabajadores = 6,
            Sistema = 7
        }

        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    /// <summary>A way of assigning notices (SATipoAsignacionAviso).</summary>
    [Table(Name = "dbo.SBA_TipoAsignacions")]
    public partial class SBA_TipoAsignacion
    {
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    public partial class SBA_TipoAlarma
    {
        /// <summary>Priority given to the alarms of this type.</summary>
        [Column]
        public int Prioridad { get; set; }

        /// <summary>The system's alarm types (SBA_TipoAlarmas.ID).</summary>
        public enum EnumTipoSistema
        {
            /// <summary>
            /// The names after RFID_ZonaNoPermitida reuse earlier values, so one number can have
            /// several names. Enum.ToString may return any of them; for example, 10 can read as
            /// Sistema or as TECNICA. Compare values, not names.
            /// </summary>
            ALARMA = 1,
            MEDICA = 2,
            MONITOR = 3,
            BANIO = 4,
            AYUDA = 5,
            INFARTO = 6,
            PGCAIDADUSUARIO = 7,
            UTC = 8,
            OPERATIVO = 9,
            TECNICA = 10,
            INCENDIO = 11,
            INTRUSION = 12,
            RFID_ZonaNoPermitida = 13,
            AlarmaResidencial = ALARMA,
            ALARMAPERSONAL = ALARMA,
            ALARMA_BANYO = BANIO,
            ALARMA_MONITOR = MONITOR,
            MEDICO = MEDICA,
            Medico = MEDICA,
            Ayuda = AYUDA,
            CAIDAS = PGCAIDADUSUARIO,
            Sistema = TECNICA,
            SistemaRFID = RFID_ZonaNoPermitida,
            ASISTENCIA = AYUDA,
            /// <summary>
            /// Explicit numbering resumes at 14 after the aliases, so each new member needs its own
            /// new explicit number.
            /// </summary>
            AyudaAlMedico = 14,
            AyudaMedicoYEnfermera = 15,
            ALARMA_PERSONAL_URGENCIA_MEDICO = 16,
            ALARAMA_PERSONAL_URGENCIA_ENFERMERA = 17,
            ALARMA_DIFERIBLE_MEDICO = 18,
            ALARMA_DIFERIBLE_URGENTE = 19,
            ALARMA_BAJA = 20,
            PERSONACOMENTARIOS = 21,
            SistemaMedico = 22,
            PulsadorEmergencia = 23,
            FueraCenter = 24
        }
    }

    /// <summary>Types of worker as the presences and attentions use them.</summary>
    public partial class SBA_TipoTrabajador
    {
        public enum EnumTipoSistema
        {
            /// <summary>
            /// The positive values and the negative staff values never overlap, so the sign alone
            /// tells the two groups apart.
            /// </summary>
            PERSONAPLANTA = 1,
            AUXILIO_MEDICO = 2,
            BotonVerde = 3,
            BotonRojo = 4,
            PresenciaBotonGenérico = 5,
            PresenciaBotonMedico = 6,
            // Worker types of the staff (SBA_TipoTrabajadors.ID).
            Enfermeria = -1,
            Medico = -2,
            Limpieza = -3,
            Mantenimiento = -4,
            Auxiliar = -5,
            Administracion = -6
        }
    }

    public partial class BDDataContext
    {
        public Table<SBA_TipoAviso> SBA_TipoAvisos => GetTable<SBA_TipoAviso>();

        public Table<SBA_TipoAccion> SBA_TipoAccions => GetTable<SBA_TipoAccion>();

        public Table<SBA_TipoActor> SBA_TipoActors => GetTable<SBA_TipoActor>();

        public Table<SBA_TipoAsignacion> SBA_TipoAsignacions => GetTable<SBA_TipoAsignacion>();
    }
}
