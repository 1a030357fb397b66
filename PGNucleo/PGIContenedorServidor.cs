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

        /// <summary>IDServicio of the integration services that name it through the server (<c>Servidor.TipoServicioIntegracion</c>).</summary>
        public enum TipoServicioIntegracion { NX04102 = 14 }
    }
}
