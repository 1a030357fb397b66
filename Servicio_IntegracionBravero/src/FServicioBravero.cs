/*
 * Shows a service window with two read-only grids: one lists devices keyed by an integer
 * identifier, the other logs timestamped events. kNotificadorInterfaz fills them through the
 * public methods, calling them with Control.Invoke so that they run on the window's UI thread.
 * Each method also takes lock(this), so calls that share this instance run one at a time. The
 * device grid keeps one row per identifier and updates it in place. The event grid is a rolling
 * log trimmed to its newest rows, and it keeps following the bottom when the user was already
 * looking there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using PGNucleo;

namespace Servicio_IntegracionBravero
{
    public class FServicioBravero : PGVentanaServicio
        {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Devices grid: column 0 holds the identifier as a boxed int, and columns 1 to 4 hold the
        /// MAC, IP, last update time and text.
        /// </summary>
        public KryptonDataGridView               listaDispositivos;
        /// <summary>
        /// Events grid: columns 0 to 3 hold MAC, IP, time and text, with the oldest row first.
        /// </summary>
        public KryptonDataGridView               listaSucesos;
        private DataGridViewTextBoxColumn        Identificador;
        private DataGridViewTextBoxColumn        Column4;
        private DataGridViewTextBoxColumn        Column5;
        private DataGridViewTextBoxColumn        Column6;
        private DataGridViewTextBoxColumn        Column7;
        private DataGridViewTextBoxColumn        Column1;
        private DataGridViewTextBoxColumn        Column2;
        private DataGridViewTextBoxColumn        Column3;
        private DataGridViewTextBoxColumn        Column8;
        /// <summary>
        /// Row cap for listaSucesos; SetSuceso trims before adding, so after any call the grid
        /// holds at most this many rows.
        /// </summary>
        private int                              _NumMaximoSucesos = 100;


        public FServicioBravero()
            {
            InitializeComponent();
            }


        protected override void OnActualizarControles(PGServicio servicio)
            {
            base.OnActualizarControles(servicio);
            }


        /// <summary>
        /// Removes only the first row whose identifier matches; an unknown identifier leaves the
        /// grid unchanged.
        /// </summary>
        public void EliminarDispositivo(int identificador)
            {
            lock (this)
                {
                foreach (DataGridViewRow fila in listaDispositivos.Rows)
                    {
                    if ((int)fila.Cells[0].Value == identificador)
                        {
                        // Returning right after the removal stops the foreach from going on over a
                        // collection that has just changed.
                        listaDispositivos.Rows.Remove(fila);
                        return;
                        }
                    }
                }
            }


        /// <summary>
        /// Upserts a device row: overwrites MAC, IP, time and text in the row with this identifier,
        /// or appends a new row when none matches.
        /// </summary>
        public void SetDispositivo(int identificador, string direccionMAC, string direccionIP, string texto)
            {
            lock (this)
                {
                string fecha = DateTime.Now.ToString("HH:mm:ss dd.MM.yyyy");
                int    indiceFila;

                foreach (DataGridViewRow fila in listaDispositivos.Rows)
                    {
                    // A row with no identifier ends the search, and the device is then appended
                    // instead of being compared with later rows.
                    if (fila.Cells[0].Value == null) break;

                    if ((int)fila.Cells[0].Value == identificador)
                        {
                        fila.Cells[1].Value = direccionMAC;
                        fila.Cells[2].Value = direccionIP;
                        fila.Cells[3].Value = fecha;
                        fila.Cells[4].Value = texto;
                        return;
                        }
                    }

                // Rows.Add() with no arguments creates an empty row and returns its index, which
                // the next lines fill cell by cell.
                indiceFila = listaDispositivos.Rows.Add();
                DataGridViewRow nuevaFila = listaDispositivos.Rows[indiceFila];
                nuevaFila.Cells[0].Value = identificador;
                nuevaFila.Cells[1].Value = direccionMAC;
                nuevaFila.Cells[2].Value = direccionIP;
                nuevaFila.Cells[3].Value = fecha;
                nuevaFila.Cells[4].Value = texto;
                }
            }


        public void SetSuceso(string direccionMAC, string direccionIP, string texto)
            {
            lock (this)
                {
                // The scroll position is read before any row is removed or added, so the bottom
                // check below reflects what the user was seeing.
                int primeraVisible = listaSucesos.FirstDisplayedScrollingRowIndex;
                int numVisibles    = listaSucesos.DisplayedRowCount(true);
                int ultimaFila     = listaSucesos.RowCount - 1;
                // On an empty grid the first index is -1 and the count is 0, so ultimaVisible is
                // -2 against ultimaFila -1 and no scrolling happens.
                int ultimaVisible  = primeraVisible + numVisibles - 1;
                string fecha       = DateTime.Now.ToString("HH:mm:ss dd.MM.yyyy");

                // With 100 rows the loop removes row 0 once, leaving 99, and the add brings the
                // count back to 100.
                while (_NumMaximoSucesos <= listaSucesos.Rows.Count)
                    {
                    listaSucesos.Rows.RemoveAt(0);
                    }

                int indiceFila = listaSucesos.Rows.Add();
                DataGridViewRow fila = listaSucesos.Rows[indiceFila];
                fila.Cells[0].Value = direccionMAC;
                fila.Cells[1].Value = direccionIP;
                fila.Cells[2].Value = fecha;
                fila.Cells[3].Value = texto;

                // Follows new rows only when the last row was on screen. With 100 rows and rows 80
                // to 99 shown, 99 equals 99, so the first shown row becomes 81; if the user had
                // scrolled up, the view stays where it was.
                if (ultimaVisible == ultimaFila)
                    {
                    listaSucesos.FirstDisplayedScrollingRowIndex = primeraVisible + 1;
                    }
                }
            }


        /// <summary>
        /// Releases the designer container, when one exists, before the base window disposes its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
            {
            if (disposing && (components != null))
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            }


        /// <summary>
        /// Designer layout: puts listaDispositivos in PanelCategoria1 and listaSucesos in
        /// PanelCategoria2 and registers them as categories with panel numbers 0 and 1. Both grids
        /// are set read-only, with no row headers, no user-added rows and full-row selection, and
        /// their last column fills the remaining width.
        /// </summary>
        private void InitializeComponent()
            {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicioBravero));
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this.listaDispositivos = new KryptonDataGridView();
            this.listaSucesos = new KryptonDataGridView();
            this.Identificador = new DataGridViewTextBoxColumn();
            this.Column4 = new DataGridViewTextBoxColumn();
            this.Column5 = new DataGridViewTextBoxColumn();
            this.Column6 = new DataGridViewTextBoxColumn();
            this.Column7 = new DataGridViewTextBoxColumn();
            this.Column1 = new DataGridViewTextBoxColumn();
            this.Column2 = new DataGridViewTextBoxColumn();
            this.Column3 = new DataGridViewTextBoxColumn();
            this.Column8 = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).BeginInit();
            this.PanelCategoria1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).BeginInit();
            this.PanelCategoria2.SuspendLayout();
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
            ((System.ComponentModel.ISupportInitialize)(this.listaDispositivos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listaSucesos)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this.listaDispositivos);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this.listaSucesos);
            // 
            // listaDispositivos
            // 
            this.listaDispositivos.AllowUserToAddRows = false;
            this.listaDispositivos.Columns.AddRange(new DataGridViewColumn[] {
                this.Identificador,
                this.Column4,
                this.Column5,
                this.Column6,
                this.Column7});
            resources.ApplyResources(this.listaDispositivos, "listaDispositivos");
            this.listaDispositivos.MultiSelect = false;
            this.listaDispositivos.Name = "listaDispositivos";
            this.listaDispositivos.ReadOnly = true;
            this.listaDispositivos.RowHeadersVisible = false;
            this.listaDispositivos.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // listaSucesos
            // 
            this.listaSucesos.AllowUserToAddRows = false;
            this.listaSucesos.AllowUserToDeleteRows = false;
            this.listaSucesos.Columns.AddRange(new DataGridViewColumn[] {
                this.Column1,
                this.Column2,
                this.Column3,
                this.Column8});
            resources.ApplyResources(this.listaSucesos, "listaSucesos");
            this.listaSucesos.Name = "listaSucesos";
            this.listaSucesos.ReadOnly = true;
            this.listaSucesos.RowHeadersVisible = false;
            this.listaSucesos.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // Identificador
            // 
            resources.ApplyResources(this.Identificador, "Identificador");
            this.Identificador.Name = "Identificador";
            this.Identificador.ReadOnly = true;
            // 
            // Column4
            // 
            resources.ApplyResources(this.Column4, "Column4");
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            // 
            // Column5
            // 
            resources.ApplyResources(this.Column5, "Column5");
            this.Column5.Name = "Column5";
            this.Column5.ReadOnly = true;
            // 
            // Column6
            // 
            resources.ApplyResources(this.Column6, "Column6");
            this.Column6.Name = "Column6";
            this.Column6.ReadOnly = true;
            // 
            // Column7
            // 
            this.Column7.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column7, "Column7");
            this.Column7.Name = "Column7";
            this.Column7.ReadOnly = true;
            // 
            // Column1
            // 
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Column2
            // 
            resources.ApplyResources(this.Column2, "Column2");
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            // 
            // Column3
            // 
            resources.ApplyResources(this.Column3, "Column3");
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            // 
            // Column8
            // 
            this.Column8.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column8, "Column8");
            this.Column8.Name = "Column8";
            this.Column8.ReadOnly = true;
            // 
            // FServicioBravero
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 0;
            pgCategoriaVentana1.Panel = this.PanelCategoria1;
            pgCategoriaVentana1.SoloLectura = false;
            pgCategoriaVentana2.Descripcion = null;
            pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana2.NumPanel = 1;
            pgCategoriaVentana2.Panel = this.PanelCategoria2;
            pgCategoriaVentana2.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
            this.Categorias.Add(pgCategoriaVentana1);
            this.Categorias.Add(pgCategoriaVentana2);
            this.Name = "FServicioBravero";
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
            this.PanelCategoria1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).EndInit();
            this.PanelCategoria2.ResumeLayout(false);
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
            ((System.ComponentModel.ISupportInitialize)(this.listaDispositivos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listaSucesos)).EndInit();
            this.ResumeLayout(false);
            }
        }
}
