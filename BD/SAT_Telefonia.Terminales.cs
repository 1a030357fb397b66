using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>The firmware (and its updater) of a peripheral type, as the XML of a FirmwareDispositivoFenbenia.</summary>
    [Table(Name = "dbo.SAT_FirmwareDispositivos")]
    public partial class SAT_FirmwareDispositivo
    {
        [Column(IsPrimaryKey = true)]
        public int IDTipoDispositivo { get; set; }

        [Column]
        public string Firmware { get; set; }
    }

    /// <summary>View: the room units (UCR, -130) of the IP terminals and their persons.</summary>
    [Table(Name = "dbo.VREC_Persona_NewUCRs")]
    public partial class VREC_Persona_NewUCR
    {
        [Column] public int? IDPersona { get; set; }
        [Column] public int IDRecurso { get; set; }
        [Column] public string Codigo { get; set; }
    }

    public partial class REC_TipoRecurso
    {
        private EntityRef<SAT_TipoRecursoNombreAlarma> _SAT_TipoRecursoNombreAlarma;

        /// <summary>The alarm text of the type, if it has one.</summary>
        [Association(Storage = "_SAT_TipoRecursoNombreAlarma", ThisKey = "ID", OtherKey = "IDTipoRecurso")]
        public SAT_TipoRecursoNombreAlarma SAT_TipoRecursoNombreAlarma
        {
            get { return _SAT_TipoRecursoNombreAlarma.Entity; }
            set { _SAT_TipoRecursoNombreAlarma.Entity = value; }
        }

        /// <summary>The telephony drivers' name for the type's name.</summary>
        public string Descripcion => Nombre;
    }

    public partial class REC_Recurso
    {
        /// <summary>The numbers the NX0370 line compares and records, as its FSK twin (LineaFenbenia) writes them: the
        /// resource types of the central terminal, the card and the readers, and the incidence types.</summary>
        public enum EnumTipoRecurso
        {
            TerminalPuestoCentral = -5,
            ServidorPresenciaFichaje = -2,
            LectorPresenciaFenbenia = -11,
            LectorPresenciaNex0125 = -17,
            LectorPresenciaEmbebidoNex0505 = -23,
            IncidenciaAviso = -2,
            IncidenciaPresencia = -5,
            IncidenciaEnvioEvento = -11,
            IncidenciaModulos = -13,
            IncidenciaTcpIp = -14,
            IncidenciaFichaje = -18,
            IncidenciaSensorCamaRestaurado = -19
        }

        /// <summary>The IP terminals (PAComun.TipoRecurso.TerminalIP and NPTerminalIP).</summary>
        public enum TiposRecurso
        {
            TerminalIP = -500,
            TerminalIP2 = -516
        }
    }

    public partial class SBA_TipoAlarma
    {
        /// <summary>Resource types the NX0015 board's messages look for: the bed sensor (-16), the coding console
        /// NX0418 (-65) and the identification card (-2).</summary>
        public enum EnumTipoRecurso
        {
            ControlAñoro = -16,
            WAECodificador = -65,
            TarjetaIndentificacion = -2
        }
    }

    public partial class SBA_TipoAccion
    {
        /// <summary>The action types a coding reason is for: tasks (2) and alarms (5), as the reasons are offered.</summary>
        public static class EnumTiposAccion
        {
            public const int TAREA = 2;
            public const int ALARMA = 5;
        }
    }

    /// <summary>The action types of the coding reasons a board lists: alarm coding (5) and task coding (2).</summary>
    public enum EnumTipoAccion
    {
        AlarmaTareaResidencial = SBA_TipoAccion.EnumTiposAccion.TAREA,
        AlarmaFenbenia = SBA_TipoAccion.EnumTiposAccion.ALARMA
    }

    public partial class BDDataContext
    {
        public Table<SAT_FirmwareDispositivo> SAT_FirmwareDispositivos => GetTable<SAT_FirmwareDispositivo>();
        public Table<VREC_Persona_NewUCR> VREC_Persona_NewUCRs => GetTable<VREC_Persona_NewUCR>();
    }
}

namespace BD.Enumeracion
{
    /// <summary>The same alarm-type names under the namespace the NX0015 board's file spells.</summary>
    public class SBA_TipoAlarma : BD.SBA_TipoAlarma
    {
    }

    public static class Enumerados
    {
        /// <summary>The RF action bits of a board's message (1 read).</summary>
        [System.Flags]
        public enum EnumAccionRF { LECTURA = 1 }
    }
}
