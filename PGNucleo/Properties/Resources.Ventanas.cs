using System.Drawing;

namespace PGNucleo.Properties
{
    public partial class Resources
    {
        /// <summary>The warning icon of the services' windows (a blank placeholder).</summary>
        public static Bitmap Warning => new Bitmap(16, 16);
    }
}
