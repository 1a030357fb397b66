namespace PGNucleo
{
    /// <summary>
    /// Settings of the server itself, stored as the configuration of service 0.
    /// </summary>
    public class PGConfiguracionNucleo : PGConfiguracion
    {
        public const int IDConfiguracionNucleo = 0;

        public string NombreCentro { get; set; } = "";

        /// <summary>Where the client PCs reach the server (the client gateway listens on its port).</summary>
        public PGDireccionTCP DireccionServidor { get; set; } = new PGDireccionTCP("127.0.0.1", 8500);

        // The mail server through which the server's notices go out.
        public string ServidorSMTP { get; set; }
        public int PuertoServidorSMTP { get; set; }
        public string UsuarioEmailOrigen { get; set; }
        /// <summary>Login on the SMTP server (except on GMAIL, which takes UsuarioEmailOrigen).</summary>
        public string UsuarioServidorSMTP { get; set; }
        public string PasswordEmailOrigen { get; set; }
        public string EmailNotificacionErrorServidorDestino { get; set; }

        /// <summary>PAC_Imagens of the IP terminals' main screen and screensaver.</summary>
        public int? IDImagenFondoPantallaCentro { get; set; }
        public int? IDImagenSalvaPantallaCentro { get; set; }

        public static PGConfiguracionNucleo DeBD()
        {
            return (PGConfiguracionNucleo)LeerDeBD(typeof(PGConfiguracionNucleo), TipoConfiguracion.Host, IDConfiguracionNucleo)
                ?? new PGConfiguracionNucleo();
        }
    }
}
