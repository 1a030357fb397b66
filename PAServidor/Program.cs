using System;
using System.Windows.Forms;
using PGNucleo;

namespace PAServidor
{
    internal static class Program
    {
        /// <summary>
        /// Starts the server with every service found beside the program, in its main window.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            PGServidor servidor = new PGServidor(AppDomain.CurrentDomain.BaseDirectory);
            Application.Run(new PGFContenedorServidor(servidor));
        }
    }
}
