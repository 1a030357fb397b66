using System.Drawing;

namespace PGNucleo.Properties
{
    /// <summary>
    /// PGNucleo's resources that the services use. No resource file of the platform survives: the images are blank
    /// placeholders, and a text whose value is unknown is empty.
    /// </summary>
    public partial class Resources
    {
        public static Bitmap Aceptar => new Bitmap(16, 16);

        public static Bitmap Cancelar => new Bitmap(16, 16);

        /// <summary>Header of the play column of the voice service's message list.</summary>
        public static string FContenedorCliente_1212 => "";
    }
}
