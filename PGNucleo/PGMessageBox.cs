using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>The program's message boxes.</summary>
    public static partial class PGMessageBox
    {
        public static void Error(string mensaje, string titulo = "")
        {
            MessageBox.Show(mensaje, titulo, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>A yes/no question; true when the answer is yes.</summary>
        public static bool Preguntar(string mensaje, string titulo = "")
        {
            return MessageBox.Show(mensaje, titulo, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
