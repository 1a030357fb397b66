namespace PAComun.Clases.NewSistemaCodificaciones.Presencia
{
    public partial class SAPresencia
    {
        /// <summary>The zone number of the IP terminal where the presence was made.</summary>
        public int IdZonaTerminal { get; set; }

        /// <summary>The code (card, PIN, wireless code) that started, renewed and ended the presence.</summary>
        public string CodigoInicio { get; set; }
        public string CodigoActualizacion { get; set; }
        public string CodigoFin { get; set; }

        /// <summary>Where and how the presence was last renewed.</summary>
        public int? IdRecursoActualizacion { get; set; }
        public int? IdZonaActualizacion { get; set; }
        public TipoIdentificacion? TipoIdentificacionActualizacion { get; set; }
    }
}
