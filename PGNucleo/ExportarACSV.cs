using System.IO;

namespace PGNucleo
{
    /// <summary>Writing CSV exports to files.</summary>
    public partial class ExportarACSV
    {
        /// <summary>Saves the whole stream as the file nombre in the folder ruta (made if missing), and rewinds the stream.</summary>
        public void GardarSecuenciaBytesComoFichero(string ruta, string nombre, Stream datos)
        {
            Directory.CreateDirectory(ruta);
            datos.Position = 0;
            using (FileStream fichero = File.Create(Path.Combine(ruta, nombre)))
                datos.CopyTo(fichero);
            datos.Position = 0;
        }
    }
}
