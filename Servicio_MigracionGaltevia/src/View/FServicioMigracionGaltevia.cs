/*
 * Service window that shows a running log of timestamped messages. The log is a read-only grid
 * placed on the base window's first category panel. MensajeLog appends one row per message and
 * drops the oldest row once the limit is reached. The designer code builds the grid and registers
 * that panel as category 0.
 */
using PGNucleo;
using PGNucleo.PGVentana;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net.Http;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace Servicio_MigracionGaltevia.View
{
    public class FServicioMigracionGaltevia : PGNucleo.PGVentanaServicio
    {
        ComponentFactory.Krypton.Toolkit.KryptonDataGridView ListaMensajes;
        System.Windows.Forms.DataGridViewTextBoxColumn Fecha;
        DataGridViewTextBoxColumn Mensaje;
        System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Maximum number of log rows kept in the grid.
        /// </summary>
        int _MaxMensajes = 500;

        public FServicioMigracionGaltevia()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Once 500 rows exist, row 0 is removed before the new row is added, so the grid never
        /// holds more than 500 rows.
        /// </summary>
        public void MensajeLog(string mensaje)
        {
            lock (this)
            {
                DateTime Ahora = DateTime.Now;
                // Format gives values like "05.03.2024 14:07:09 ", including the trailing space.
                string fecha = Ahora.ToString("dd.MM.yyyy HH:mm:ss ");
                if (ListaMensajes.Rows.Count >= _MaxMensajes)
                {
                    ListaMensajes.Rows.RemoveAt(0);
                }
                DataGridViewRow r = ListaMensajes.Rows[ListaMensajes.Rows.Add(1)];
                r.Cells[0].Value = fecha;
                r.Cells[1].Value = mensaje;

            }
        }

        /// <summary>
        /// Removes every row from the log grid.
        /// </summary>
        private void kryptonButton1_Click(object sender, EventArgs e)
        {
            ListaMensajes.Rows.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Every category panel is wrapped in BeginInit/EndInit and the layout is suspended, so the
        /// properties applied in between take effect together when EndInit and ResumeLayout run.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FServicioMigracionGaltevia));
            this.ListaMensajes = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Mensaje = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).BeginInit();
            this.PanelCategoria1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria14)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria15)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria17)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria18)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria19)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria20)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._PanelFondo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ListaMensajes)).BeginInit();
            this.SuspendLayout();
            this.PanelCategoria1.Controls.Add(this.ListaMensajes);
            this.ListaMensajes.AllowUserToAddRows = false;
            this.ListaMensajes.AllowUserToDeleteRows = false;
            this.ListaMensajes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Fecha,
            this.Mensaje});
            resources.ApplyResources(this.ListaMensajes, "ListaMensajes");
            this.ListaMensajes.MultiSelect = false;
            this.ListaMensajes.Name = "ListaMensajes";
            this.ListaMensajes.ReadOnly = true;
            this.ListaMensajes.RowHeadersVisible = false;
            resources.ApplyResources(this.Fecha, "Fecha");
            this.Fecha.Name = "Fecha";
            this.Fecha.ReadOnly = true;
            this.Mensaje.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;

            resources.ApplyResources(this.Mensaje, "Mensaje");
            this.Mensaje.Name = "Mensaje";
            this.Mensaje.ReadOnly = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 0;
            pgCategoriaVentana1.Panel = this.PanelCategoria1;
            pgCategoriaVentana1.SoloLectura = false;
            pgCategoriaVentana1.Visible = true;
            this.Categorias.Add(pgCategoriaVentana1);
            this.Name = "FServicioMigracionGaltevia";
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
            this.PanelCategoria1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria14)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria15)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria17)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria18)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria19)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria20)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._PanelFondo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ListaMensajes)).EndInit();

            this.ResumeLayout(false);
        }

        #endregion
    }
}
