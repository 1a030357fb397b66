namespace PGNucleo.Clases.Areas.PGSesion
{
    /// <summary>A user's session: who works (-1 is the server itself) under which licence.</summary>
    public class PGSesion
    {
        public int IDUsuario { get; private set; }

        public PGLicencia Licencia { get; private set; }

        public static PGSesion IniciarSesion(int idUsuario, PGLicencia licencia)
        {
            return new PGSesion { IDUsuario = idUsuario, Licencia = licencia };
        }
    }
}
