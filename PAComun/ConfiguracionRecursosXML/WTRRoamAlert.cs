namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>A RoamAlert WTR (part 035): its address on the bus.</summary>
    public partial class WTRRoamAlert : DispositivoRoamAlert
    {
        public int Direccion { get; set; }
    }
}
