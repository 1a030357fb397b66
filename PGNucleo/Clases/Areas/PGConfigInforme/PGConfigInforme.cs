using System.Collections.Generic;
using PGNucleo.Clases.Areas.PGBuscador;

namespace PGNucleo.Clases.Areas.PGConfigInforme
{
    /// <summary>The saved settings of a report (PGT_Informes.Configuracion): the result fields it shows.</summary>
    public class PGConfigInforme : PGObjetoSerializableXML
    {
        /// <summary>The fields shown, in order; empty shows the search's own.</summary>
        public List<string> CamposVisibles { get; set; } = new List<string>();

        /// <summary>Applies the settings to the search before it runs.</summary>
        public void AplicarEnBusqueda(PGConfigBuscador buscador)
        {
            if (CamposVisibles.Count == 0)
                return;
            foreach (PGCampoResultado campo in buscador.CamposResultado)
                campo.Visible = CamposVisibles.Contains(campo.Campo);
            buscador.CamposResultado.Sort((a, b) => CamposVisibles.IndexOf(a.Campo).CompareTo(CamposVisibles.IndexOf(b.Campo)));
        }
    }
}
