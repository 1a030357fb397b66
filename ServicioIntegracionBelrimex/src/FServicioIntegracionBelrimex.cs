/*
 * Shows the service's event log as a three-column grid of identifier, timestamp and text, with
 * each row colored by message type. Callers add entries through SetMensaje, which appends a row
 * and trims the oldest rows beyond _MaxNumRegistros. It keeps the view pinned to the newest row
 * only when the last row was already visible before the insert. InitializeComponent builds the
 * grid inside PanelCategoria2 and registers that panel as the window's only category.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PGNucleo;
using ComponentFactory.Krypton.Toolkit;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using ServicioIntegracionBelrimex.VisorSucesosLib;

namespace ServicioIntegracionBelrimex
{
    public class FServicioIntegracionBelrimex : PGVentanaServicio
    {
        /// <summary>
        /// Row cap for the grid. For example, the 501st message causes row 0, the oldest, to be
        /// removed.
        /// </summary>
        private int _MaxNumRegistros = 500;

        public KryptonDataGridView ListaMensajes;
        private System.Windows.Forms.DataGridViewTextBoxColumn Identificador;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.ComponentModel.IContainer components = null;

        public FServicioIntegracionBelrimex()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Edits the grid directly, so it must run on the window's UI thread; VisorSucesos.Set
        /// reaches it through Invoke.
        /// </summary>
        public void SetMensaje(UInt32 idMensaje, VisorSucesos.TipoMensaje tipo, string texto, DateTime fecha)
        {
            // Controlar si el scroli está al final para restablecerlo luego al añadir una entrada.
            int primeraLineaVisible = ListaMensajes.FirstDisplayedScrollingRowIndex;
            // Passing true also counts a partly shown bottom row. The counts are taken before the
            // insert, so they describe the view the user was looking at.
            int numLineasVisibles = ListaMensajes.DisplayedRowCount(true);
            int indiceUltimaLineaTabla = ListaMensajes.RowCount - 1;
            // For example, first visible row 10 with 20 rows shown gives 29; with 30 rows in the
            // table this equals indiceUltimaLineaTabla, so the view is at the bottom.
            int indiceUltimaLineaVisible = primeraLineaVisible + numLineasVisibles - 1;

            int lineaNueva = ListaMensajes.Rows.Add();
            DataGridViewRow fila = ListaMensajes.Rows[lineaNueva];
            switch (tipo)
            {
                case VisorSucesos.TipoMensaje.Error:
                    fila.DefaultCellStyle.BackColor = Color.FromArgb(255, 200, 200);
                    fila.DefaultCellStyle.ForeColor = Color.FromArgb(100, 0, 0);
                    break;
                case VisorSucesos.TipoMensaje.Atencion:
                    fila.DefaultCellStyle.BackColor = Color.FromArgb(200, 255, 200);
                    fila.DefaultCellStyle.ForeColor = Color.FromArgb(0, 100, 0);
                    break;
                case VisorSucesos.TipoMensaje.Informacion:
                    fila.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                    fila.DefaultCellStyle.ForeColor = Color.FromArgb(100, 100, 100);
                    break;
                // Debug, and any other value, gets the pale yellow style.
                default:
                    fila.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 198);
                    fila.DefaultCellStyle.ForeColor = Color.FromArgb(100, 100, 100);
                    break;
            }
            // The id is padded to eight uppercase hex digits, e.g. 255 becomes "000000FF".
            ListaMensajes.Rows[lineaNueva].Cells[0].Value = idMensaje.ToString("X8");
            ListaMensajes.Rows[lineaNueva].Cells[1].Value = fecha.ToString("yyyy.MM.dd HH:mm:ss.fff");
            ListaMensajes.Rows[lineaNueva].Cells[2].Value = texto;

            // Removes rows from the top, once for each row over the cap. For example, 503 rows
            // with a cap of 500 removes three rows.
            for (int i = ListaMensajes.RowCount; i > _MaxNumRegistros; i--) ListaMensajes.Rows.RemoveAt(0);

            if (ListaMensajes.RowCount < numLineasVisibles)
            {
                // La información mostrada es inferior al número de líneas que caben en el panel. Mantener siempre el foco arriba.
                ListaMensajes.FirstDisplayedScrollingRowIndex = 0;
            }
            else
            {
                // Scrolls only if the bottom row was visible before the insert, so a user reading
                // older entries keeps their place. For example, 500 rows with 20 visible puts row
                // 480 first.
                if (indiceUltimaLineaVisible == indiceUltimaLineaTabla) ListaMensajes.FirstDisplayedScrollingRowIndex = ListaMensajes.RowCount - numLineasVisibles;
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// Column headers and sizes come from the resource file. The third column fills the
        /// remaining width, and the grid cannot be edited by adding or deleting rows.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicioIntegracionBelrimex));
            PGNucleo.PGVentana.PGCategoriaVentana pGCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            ListaMensajes = new KryptonDataGridView();
            Identificador = new DataGridViewTextBoxColumn();
            Column1 = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria2).BeginInit();
            PanelCategoria2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria5).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria6).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria7).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria8).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria9).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria10).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria11).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria12).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria13).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria14).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria15).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria16).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria17).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria18).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria19).BeginInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria20).BeginInit();
            ((System.ComponentModel.ISupportInitialize)_PanelFondo).BeginInit();
            ((System.ComponentModel.ISupportInitialize)ListaMensajes).BeginInit();
            SuspendLayout();
            // 
            // PanelCategoria2
            // 
            PanelCategoria2.Controls.Add(ListaMensajes);
            // 
            // ListaMensajes
            // 
            ListaMensajes.AllowUserToAddRows = false;
            ListaMensajes.AllowUserToDeleteRows = false;
            ListaMensajes.Columns.AddRange(new DataGridViewColumn[] { Identificador, Column1, dataGridViewTextBoxColumn1 });
            resources.ApplyResources(ListaMensajes, "ListaMensajes");
            ListaMensajes.Name = "ListaMensajes";
            ListaMensajes.RowHeadersVisible = false;
            ListaMensajes.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // Identificador
            // 
            resources.ApplyResources(Identificador, "Identificador");
            Identificador.Name = "Identificador";
            // 
            // Column1
            // 
            resources.ApplyResources(Column1, "Column1");
            Column1.Name = "Column1";
            // 
            // dataGridViewTextBoxColumn1
            // 
            dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;

            resources.ApplyResources(pGCategoriaVentana1, "pgCategoriaVentana1");
            pGCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pGCategoriaVentana1.NumPanel = 1;
            pGCategoriaVentana1.Panel = PanelCategoria2;
            pGCategoriaVentana1.SoloLectura = false;
            pGCategoriaVentana1.Visible = true;
            Categorias.Add(pGCategoriaVentana1);
            Name = "FServicioIntegracionBelrimex";
            ((System.ComponentModel.ISupportInitialize)PanelCategoria1).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria2).EndInit();
            PanelCategoria2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)PanelCategoria3).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria4).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria5).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria6).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria7).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria8).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria9).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria10).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria11).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria12).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria13).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria14).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria15).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria16).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria17).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria18).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria19).EndInit();
            ((System.ComponentModel.ISupportInitialize)PanelCategoria20).EndInit();
            ((System.ComponentModel.ISupportInitialize)_PanelFondo).EndInit();
            ((System.ComponentModel.ISupportInitialize)ListaMensajes).EndInit();
            ResumeLayout(false);

        }
    }
}
