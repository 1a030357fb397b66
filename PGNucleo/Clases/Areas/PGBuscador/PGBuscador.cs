using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using PGNucleo.Clases.Areas.PGBuscador;

namespace PGNucleo.Clases.Areas.PGBuscador
{
    /// <summary>A text field the user can search by: its column and its title.</summary>
    public class PGCampoBusqueda_Cadena
    {
        public string Campo { get; set; }

        public string Titulo { get; set; }

        public PGCampoBusqueda_Cadena()
        {
        }

        public PGCampoBusqueda_Cadena(string campo, string titulo)
        {
            Campo = campo;
            Titulo = titulo;
        }
    }

    public partial class PGConfigBuscadorSQL
    {
        /// <summary>The search window's title.</summary>
        public string Titulo { get; set; }

        /// <summary>The view's SQL: the same text as SQL.</summary>
        [XmlIgnore]
        public string VistaSQL { get { return SQL; } set { SQL = value; } }

        public List<PGCampoBusqueda_Cadena> CamposBusqueda { get; set; } = new List<PGCampoBusqueda_Cadena>();

        /// <summary>The result column that identifies a row.</summary>
        public string CampoID { get; set; }

        /// <summary>Whether one text is searched in every search field.</summary>
        public bool BusquedaGlobalActiva { get; set; }

        /// <summary>Whether each search field has its own box.</summary>
        public bool BusquedaPorCamposVisible { get; set; }
    }
}

namespace PGNucleo
{
    /// <summary>Runs a search in a modal window: the user filters the rows by the search fields and picks some.</summary>
    public static class PGBuscador
    {
        /// <summary>The rows the user picked (none when the window is cancelled).</summary>
        public static List<DataRow> BuscarDataRowsModal(PGConfigBuscadorSQL config)
        {
            DataTable tabla = config.Buscar();
            var panel = new TableLayoutPanel { ColumnCount = 2, Width = 500, Height = 400 };
            var filtros = new List<Tuple<string[], TextBox>>();
            if (config.BusquedaGlobalActiva)
                filtros.Add(Tuple.Create(config.CamposBusqueda.Select(x => x.Campo).ToArray(), AnyadirFiltro(panel, "")));
            if (config.BusquedaPorCamposVisible)
                foreach (PGCampoBusqueda_Cadena campo in config.CamposBusqueda)
                    filtros.Add(Tuple.Create(new[] { campo.Campo }, AnyadirFiltro(panel, campo.Titulo)));
            var rejilla = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, AutoGenerateColumns = false };
            foreach (PGCampoResultado campo in config.CamposResultado)
                rejilla.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = campo.Campo, HeaderText = campo.Titulo, Visible = campo.Visible });
            panel.Controls.Add(rejilla);
            panel.SetColumnSpan(rejilla, 2);
            Action filtrar = () =>
            {
                DataTable vista = tabla.Clone();
                foreach (DataRow fila in tabla.Rows)
                    if (filtros.All(f => f.Item2.Text == "" || f.Item1.Any(c => Convert.ToString(fila[c]).IndexOf(f.Item2.Text, StringComparison.CurrentCultureIgnoreCase) >= 0)))
                        vista.ImportRow(fila);
                rejilla.DataSource = vista;
            };
            filtros.ForEach(f => f.Item2.TextChanged += (s, e) => filtrar());
            filtrar();
            using (var dialogo = new PGDialogoModal())
            {
                if (dialogo.Mostrar(config.Titulo, config.DescripcionBusqueda, panel, PGDialogoModal.TModo.DialogoAceptarCancelar) != DialogResult.OK)
                    return new List<DataRow>();
            }
            return rejilla.SelectedRows.Cast<DataGridViewRow>().Select(x => ((DataRowView)x.DataBoundItem).Row).ToList();
        }

        private static TextBox AnyadirFiltro(TableLayoutPanel panel, string titulo)
        {
            var caja = new TextBox { Dock = DockStyle.Fill };
            panel.Controls.Add(new Label { Text = titulo, AutoSize = true });
            panel.Controls.Add(caja);
            return caja;
        }
    }
}
