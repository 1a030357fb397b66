namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0340 door-entry terminal: its door-entry parameters (ConfigPortero, programmed from
    /// 3000/3500) and its own general settings (ConfigNX0340).</summary>
    public partial class NX0340 : Terminal
    {
        /// <summary>The NX0340's settings that go to their own terminal parameters.</summary>
        public class ConfiguracionGeneralNX0340
        {
            public bool AbrirAccesosSinHora { get; set; }
            public bool CambioHorarioInvierno { get; set; }
            public int TiempoPrimeraDescarga { get; set; }
            public int TiempoEntreDescargas { get; set; }
            public int MaxReintentosDescargas { get; set; }
            public int HorasAutoChk { get; set; }
            public int HoraInicioNoche { get; set; }
            public int HoraFinNoche { get; set; }
        }

        public Protocolo.ConfiguracionPortero ConfigPortero { get; set; } = new Protocolo.ConfiguracionPortero();

        public ConfiguracionGeneralNX0340 ConfigNX0340 { get; set; } = new ConfiguracionGeneralNX0340();
    }
}
