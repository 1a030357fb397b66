namespace PAComun.NewServicioConfiguracionIP
{
    /// <summary>Size (pixels) and format (GestorImagen.TipoFormato) of the images sent to the IP devices: reasons, clients and workers.</summary>
    public partial class NewCfgServicioConfiguracionIP
    {
        public int ImagenTipoMotivoDimX { get; set; } = 50;
        public int ImagenTipoMotivoDimY { get; set; } = 50;
        public int FormatoImagenTipoMotivo { get; set; } = 4;
        public int ImagenClienteDimX { get; set; } = 200;
        public int ImagenClienteDimY { get; set; } = 200;
        public int FormatoImagenCliente { get; set; } = 4;
        public int ImagenTrabajadorDimX { get; set; } = 100;
        public int ImagenTrabajadorDimY { get; set; } = 250;
        public int FormatoImagenTrabajador { get; set; } = 4;
    }
}
