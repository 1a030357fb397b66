namespace PGNucleo
{
    /// <summary>
    /// Settings of the server itself, stored as the configuration of service 0.
    /// </summary>
    public class PGConfiguracionNucleo : PGConfiguracion
    {
        public const int IDConfiguracionNucleo = 0;

        public string NombreCentro { get; set; } = "";

        public static PGConfiguracionNucleo DeBD()
        {
            return (PGConfiguracionNucleo)LeerDeBD(typeof(PGConfiguracionNucleo), TipoConfiguracion.Host, IDConfiguracionNucleo)
                ?? new PGConfiguracionNucleo();
        }
    }
}
