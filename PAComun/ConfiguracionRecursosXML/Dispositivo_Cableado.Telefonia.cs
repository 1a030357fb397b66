namespace PAComun.ConfiguracionRecursosXML
{
    public partial class Dispositivo_Cableado
    {
        /// <summary>Where an input is wired: the terminal's own board (Base, also called Interno), a bus module
        /// (1-127) or an expansion module (128 and up).</summary>
        public enum ModuloCableado
        {
            Base = 0,
            Interno = Base
        }

        /// <summary>The alarm priority of an input, as the terminal models name them.</summary>
        public enum TipoPrioridadAlarma
        {
            Baja,
            Media,
            Alta,
            Máxima,
            Critica,
            Wez,
            Alarma,
            VecinoVigilante,
            MedicoVigilante,
            ServicioSeguridad,
            Fuego,
            Tecnico,
            Pickea,
            PickeaSupervision,
            NoVigilanteSupervision,
            Coaccion,
            Incendio,
            Medica,
            Robo,
            Evento,
            Preventiva,
            Proteccion,
            Programable,
            Seguridad
        }

        public TipoPrioridadAlarma Prioridad { get; set; }

        public bool Supervisado { get; set; }

        /// <summary>Order among the devices of the same type on a terminal (numbers their names).</summary>
        public int Orden { get; set; }
    }
}
