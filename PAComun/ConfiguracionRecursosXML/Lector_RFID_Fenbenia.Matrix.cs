namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>What part 031 reads of a Fenbenia reader on an access-control hub.</summary>
    public partial class Lector_RFID_Fenbenia
    {
        public string NumeroSerieSalida { get; set; }
        public double? DuracionPulsoOFF { get; set; }
        public int? CalendarioApertura { get; set; }
    }

    public partial class DispositivoRoamAlert
    {
        /// <summary>The code (hexadecimal) as a number; 0 when it is not one.</summary>
        public uint Codigo_UInt => uint.TryParse(Codigo, System.Globalization.NumberStyles.HexNumber, null, out uint codigo) ? codigo : 0;
    }
}
