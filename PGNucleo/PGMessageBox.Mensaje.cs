namespace PGNucleo
{
    public static partial class PGMessageBox
    {
        /// <summary>A message: an information one.</summary>
        public static void Mensaje(string mensaje, string titulo = "")
        {
            Informar(mensaje, titulo);
        }
    }
}
