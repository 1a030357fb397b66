namespace PAComun.NewServicioConfiguracionIP
{
    /// <summary>Resource types that the IP terminal configuration service reads (this build's numbers for the card and
    /// the room control unit).</summary>
    public enum Recurso
    {
        TarjetaPersona = -2,
        UCR = -130
    }
}

namespace PAComun
{
    public static partial class TipoRecurso
    {
        /// <summary>IP terminal (NewTerminalIP) and IP terminal with touch screen (TerminalIPPantallaTactil).</summary>
        public const int TerminalIP = -500;
        public const int NPTerminalIP = -516;
    }
}

namespace PAComun.NewServicioConfiguracionIP
{
    /// <summary>IDServicio of the services whose settings the IP terminal configuration service reads.</summary>
    public enum Servicios
    {
        ServicioTelefonia = 3
    }
}
