namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>A RoamAlert receiver antenna on an RS-485 bus (part 035): the strongest power it has learnt, and whether it is an NX0050.</summary>
    public partial class ReceiverRoamAlert : DispositivoRoamAlert
    {
        public byte PotenciaMaxima { get; set; }

        public bool EsNX050 { get; set; }
    }
}
