namespace PAComun.ServicioAlarmas
{
    public partial class NotificarPresencia
    {
        /// <summary>The terminal's resource type, its SIP address and the card read, when a terminal reports the presence.</summary>
        public int IDTipoTerminal { get; set; }
        public string Extension { get; set; }
        public string Tarjeta { get; set; }
    }
}
