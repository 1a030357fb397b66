namespace PGNucleo
{
    /// <summary>
    /// What a service sees of the server that hosts it.
    /// </summary>
    public interface PGIContenedorServidor
    {
        void EnviarEvento(PGServicio origen, PGEvento evento);

        PGLicencia Licencia { get; }

        PGConfiguracionNucleo ConfiguracionNucleo { get; }
    }
}
