using PAComun.Clases.ServicioMigracion;

namespace PAComun.Clases
{
    /// <summary>
    /// What part 057 reads: the handhelds' password, the remote client server that it syncs with (address, port, user,
    /// password), the company of this installation, the last stamp received from the client and the time between two
    /// requests for the client's changes.
    /// </summary>
    public partial class ConfiguracionWebsockets
    {
        public string Password { get; set; }
        public string IpCliente { get; set; }
        public int? ClientePuerto { get; set; }
        public string Usuario { get; set; }
        public string ClientePass { get; set; }
        public int IDEmpresa { get; set; }
        public long rowcolumn { get; set; }
        public int TiempoMigracion { get; set; } = 1;
        public TipoUnidadTiempoMigracion UnidadesMigracion { get; set; } = TipoUnidadTiempoMigracion.minutos;
    }
}
