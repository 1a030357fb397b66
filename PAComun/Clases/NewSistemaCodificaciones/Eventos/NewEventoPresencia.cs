using PGNucleo;

namespace PAComun.Clases.NewSistemaCodificaciones.Eventos
{
    /// <summary>A terminal reports a presence opened, updated or closed (parts 055 → 016).</summary>
    public partial class NewEventoPresencia : PGEvento
    {
        public Presencia.SAPresencia Presencia { get; set; }
    }

    /// <summary>Part 016's answer to a terminal's codings (NewEventoCodificacionTerminal).</summary>
    public partial class ResultadoCodificacion : PGEvento
    {
        public bool Resultado { get; set; }

        public System.Guid Referencia { get; set; }
    }
}

namespace PAComun.Clases.NewSistemaCodificaciones.Eventos
{
    /// <summary>A terminal sends the codings (tasks done, voice notes) made there (parts 017, 034, 055 → 016).</summary>
    public partial class NewEventoCodificacionTerminal : PGEvento
    {
        /// <summary>The coding (HORARIO_Codificaciones.ID) of an hourly coding.</summary>
        public int ID { get; set; }

        public System.Collections.Generic.List<CodificacionActividad.SACodificacion> Codificaciones { get; set; } = new System.Collections.Generic.List<CodificacionActividad.SACodificacion>();
    }

    /// <summary>A terminal's hourly coding; part 016 only logs it.</summary>
    public partial class NewEventoCodificacionHoraria : PGEvento
    {
    }
}
