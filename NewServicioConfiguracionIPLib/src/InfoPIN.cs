namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// A worker's PIN as it is programmed in the terminals, like a card (InfoTarjeta).
    /// </summary>
    public class InfoPIN
    {
        public int Identificador { get; set; }
        public int IdTrabajador { get; set; }
        public string Trabajador { get; set; }
        public string PIN { get; set; }
        public int IdPermisos { get; set; }
        public int IdFuncion { get; set; }
        public bool Procesado { get; set; }
    }
}
