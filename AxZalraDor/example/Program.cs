namespace AxZalraDorEjemplo
{
    using System;
    using System.Windows.Forms;
    using AxZalraDor;

    /// <summary>
    /// Asks the scanner control for a document and prints the holder's names. Where the control is
    /// not registered (always under Mono) the host never attaches it, and the call's
    /// InvalidActiveXStateException is printed instead.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            using (AxVallezaIdAx lector = new AxVallezaIdAx())
            {
                try
                {
                    lector.CreateControl();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CreateControl: " + ex.GetType().Name + ": " + ex.Message);
                }
                try
                {
                    int resultado = lector.VALLEZAGetDocument(0, 1);
                    Console.WriteLine("VALLEZAGetDocument: " + resultado);
                    Console.WriteLine("Nombre: " + lector.VALLEZAGetNombre() + " " + lector.VALLEZAGetApellido1() + " " + lector.VALLEZAGetApellido2());
                }
                catch (AxHost.InvalidActiveXStateException ex)
                {
                    Console.WriteLine("InvalidActiveXStateException: " + ex);
                }
            }
            return 0;
        }
    }
}
