namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// Información de una tarjeta a interpretar
    /// </summary>
    public class InfoTarjeta
    {
        public int IdTarjeta { get; set; }  //id de la tarjeta en GTI
        public int IdTrabajador { get; set; }
        public string Trabajador { get; set; } //nombre del trabajador
        /// <summary>
        /// Codigo and PIN are kept as strings, not numbers.
        /// </summary>
        public string Codigo { get; set; }  //código de la tarjeta
        public string PIN { get; set; }
        public int IdPermisos { get; set; }
        public int IdFuncion { get; set; }  //tipo de función de la tarjeta
        /// <summary>
        /// False until this card has been interpreted, which is also the default for a new
        /// instance.
        /// </summary>
        public bool Procesado { get; set; } //indica si la tarjeta ya se ha interpretado
    }
}
