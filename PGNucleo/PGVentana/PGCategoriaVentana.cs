using System.Windows.Forms;

namespace PGNucleo.PGVentana
{
    /// <summary>
    /// One category of a service window: a title in the window's list and the panel shown when it is chosen.
    /// </summary>
    public class PGCategoriaVentana
    {
        public string Titulo { get; set; }

        public string Descripcion { get; set; }

        public bool IncluirTituloEnDescripcion { get; set; }

        public int NumPanel { get; set; }

        public Panel Panel { get; set; }

        public bool SoloLectura { get; set; }

        public bool Visible { get; set; } = true;

        public override string ToString()
        {
            return Titulo ?? Descripcion ?? "";
        }
    }
}
