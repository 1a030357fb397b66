namespace PAComun.ServicioAlarmas
{
    public partial class NotificarPresencia
    {
        /// <summary>The SIP address where the terminal is reached (MEDIP terminals, part 036).</summary>
        public string IP { get; set; }
    }
}
