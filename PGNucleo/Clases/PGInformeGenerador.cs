using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using PGNucleo.Clases.Areas.PGBuscador;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace PGNucleo.Clases
{
    /// <summary>Writes a search's result as a report file: CSV, or PDF (through the PdfPig package).</summary>
    public static class PGInformeGenerador
    {
        /// <summary>The shown result fields of the search (all columns of the table when it names none).</summary>
        private static List<PGCampoResultado> Columnas(DataTable tabla, PGConfigBuscador buscador, List<PGCampoResultado> columnas = null)
        {
            if (columnas != null && columnas.Count > 0)
                return columnas;
            List<PGCampoResultado> r = buscador.CamposResultado.Where(c => c.Visible && tabla.Columns.Contains(c.Campo)).ToList();
            return r.Count > 0 ? r : tabla.Columns.Cast<DataColumn>().Select(c => new PGCampoResultado(c.ColumnName, c.ColumnName, true)).ToList();
        }

        /// <summary>A title line, then one line a row, fields split by separador (quoted when they hold it).</summary>
        public static Stream GenerarInformeCSV(DataTable tabla, PGConfigBuscador buscador, string separador)
        {
            List<PGCampoResultado> columnas = Columnas(tabla, buscador);
            string Campo(string v) => v.Contains(separador) || v.Contains("\"") || v.Contains("\n") ? "\"" + v.Replace("\"", "\"\"") + "\"" : v;
            StringBuilder csv = new StringBuilder();
            csv.Append(string.Join(separador, columnas.Select(c => Campo(c.Titulo ?? c.Campo)))).Append("\r\n");
            foreach (DataRow fila in tabla.Rows)
                csv.Append(string.Join(separador, columnas.Select(c => Campo(fila[c.Campo]?.ToString() ?? "")))).Append("\r\n");
            return new MemoryStream(Encoding.UTF8.GetBytes(csv.ToString()));
        }

        /// <summary>The table as PDF pages (A4, Helvetica): the titles, then one line a row.</summary>
        public static Stream GenerarInformeStream(PGConfigBuscador buscador, List<PGCampoResultado> columnas, DataTable tabla)
        {
            columnas = Columnas(tabla, buscador, columnas);
            List<string> lineas = new List<string> { string.Join(" | ", columnas.Select(c => c.Titulo ?? c.Campo)) };
            foreach (DataRow fila in tabla.Rows)
                lineas.Add(string.Join(" | ", columnas.Select(c => fila[c.Campo]?.ToString() ?? "")));
            PdfDocumentBuilder pdf = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont letra = pdf.AddStandard14Font(Standard14Font.Helvetica);
            for (int i = 0; i < lineas.Count; i += 60)
            {
                PdfPageBuilder pagina = pdf.AddPage(PageSize.A4);
                for (int j = 0; j < 60 && i + j < lineas.Count; j++)
                    pagina.AddText(lineas[i + j], 9, new PdfPoint(30, 800 - 12 * j), letra);
            }
            return new MemoryStream(pdf.Build());
        }
    }
}
