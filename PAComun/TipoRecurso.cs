namespace PAComun
{
    /// <summary>REC_TipoRecursos of the product's devices (negative IDs, rows in BD.sql): as codes and as the enum Fijo.</summary>
    public static partial class TipoRecurso
    {
        public const int Codigo_ElectroNeX_ConcentradorAlarmas = -150;
        public const int Codigo_ElectroNeX_DetectorSaltoCorreosPuertaRadarVolumetricoFotoelectrico = -151;
        public const int Codigo_ElectroNeX_Mando = -152;

        public enum Fijo
        {
            AUTOMATA_TRONIC = -160,
            ENTRADA_CABLEADO_GENERICO = -161,
            BOTON_ATENDIDO = -162,
            /// <summary>Also the incidence type of what a service records by itself.</summary>
            ORIGEN_SERVICIO = -163
        }
    }

    /// <summary>States of a resource (REC_Recursos.IDTipoEstadoRecurso).</summary>
    public enum EstadoRecurso
    {
        DISPONIBLE = 1
    }

    /// <summary>Types of zone (PLA_Zonas.IDTipoZona): 1 the room-level zone where attentions are booked.</summary>
    public static partial class TipoZona
    {
        public const int Zona = 1;

        public enum TipoZonaEnum
        {
            Habitación = Zona
        }
    }

    /// <summary>Alarm types (SBA_TipoAlarma.ID) of the technical alarms that the devices' services raise.</summary>
    public static partial class TipoAlarma
    {
        public const int AlarmaTecnica = 5;
        public const int AlarmaTecnicaRearme = 6;
    }
}
