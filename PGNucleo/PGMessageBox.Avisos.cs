/*
 * Shows a blocking standard message box with a single OK button; the two methods differ only in
 * icon, and the title defaults to empty.
 */
using System.Windows.Forms;

namespace PGNucleo
{
    public static partial class PGMessageBox
    {
        /// <summary>An information message.</summary>
        public static void Informar(string mensaje, string titulo = "")
        {
            MessageBox.Show(mensaje, titulo, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>A warning message.</summary>
        public static void Avisar(string mensaje, string titulo = "")
        {
            MessageBox.Show(mensaje, titulo, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
