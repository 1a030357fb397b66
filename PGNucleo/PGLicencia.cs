using System.Collections.Generic;

namespace PGNucleo
{
    /// <summary>
    /// The installation's licence: the services and modules it allows. No licence key can be read here, so DeBD gives
    /// a licence that allows nothing.
    /// </summary>
    public partial class PGLicencia
    {
        public List<int> ServiciosLicenciados { get; } = new List<int>();

        public List<int> ModulosLicenciados { get; } = new List<int>();

        public bool ServicioLicenciado(int idServicio)
        {
            return ServiciosLicenciados.Contains(idServicio);
        }

        public static PGLicencia DeBD(bool comprobarFecha, bool comprobarLimites)
        {
            return new PGLicencia();
        }
    }
}
