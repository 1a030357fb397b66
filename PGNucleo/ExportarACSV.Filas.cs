using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace PGNucleo
{
    public partial class ExportarACSV
    {
        private readonly List<List<string>> _Filas = new List<List<string>>();

        /// <summary>Starts a new row.</summary>
        public void NuevaFila() => _Filas.Add(new List<string>());

        /// <summary>Adds a field to the last row (quoted when it holds the separator, a quote or a line break).</summary>
        public void NuevoCampo(string valor)
        {
            valor = valor ?? "";
            if (valor.IndexOfAny(new[] { ';', '"', '\n', '\r' }) >= 0)
                valor = "\"" + valor.Replace("\"", "\"\"") + "\"";
            _Filas.Last().Add(valor);
        }

        /// <summary>Writes the rows to the file, fields separated by ';' (its folder is made if missing); OpenFile opens it afterwards.</summary>
        public void GuardarFichero(string fichero, bool OpenFile)
        {
            string carpeta = Path.GetDirectoryName(Path.GetFullPath(fichero));
            Directory.CreateDirectory(carpeta);
            File.WriteAllLines(fichero, _Filas.Select(f => string.Join(";", f)), Encoding.UTF8);
            if (OpenFile)
                Process.Start(fichero);
        }
    }
}
