/*
 * Status window for the integration service, built on the framework's service-window base. Each
 * time the base class calls OnActualizarControles, it shows whether the client is connected and
 * rebuilds a grid of the connected terminals from the service. Separately, InsertarMensajeLog
 * appends timestamped origin, destination and message rows to a second grid, which the clear
 * button empties. InitializeComponent puts the terminal grid on category panel 0 and the message
 * log on panel 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PGNucleo;

namespace Servicio_IntegracionDravavio
{
    public class FServicio_IntegracionDravavio : PGVentanaServicio
    {
        /// <summary>
        /// Set on every refresh from the service passed in, so it always reflects the last service
        /// shown.
        /// </summary>
        private Servicio_IntegracionDravavio _Servicio;
        private IContainer components;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _GridClientes;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel LEstado;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGVMensajes;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BVaciarListaMensaejs;
        private DataGridViewTextBoxColumn Col_Fecha;
        private DataGridViewTextBoxColumn Col_Origen;
        private DataGridViewTextBoxColumn Col_Destino;
        private DataGridViewTextBoxColumn Col_Mensaje;

        public FServicio_IntegracionDravavio()
        {
            this.InitializeComponent();
        }

        protected override void OnActualizarControles(PGServicio servicio)
        {
            base.OnActualizarControles(servicio);
            // A service of any other type makes this cast throw InvalidCastException.
            this._Servicio = (Servicio_IntegracionDravavio)servicio;
            if (this._Servicio.ClienteConectado)
            {
                this.LEstado.Text = global::Servicio_IntegracionDravavio.Properties.Resources.FServicio_IntegracionDravavio_Conectado; 
            }
            else
            {
                this.LEstado.Text = global::Servicio_IntegracionDravavio.Properties.Resources.FServicio_IntegracionDravavio_Desconectado; 
            }
            // A new table is built on every refresh, so rows for terminals that have gone are
            // dropped, not kept.
            DataTable table = new DataTable();
            DataColumn column4 = new DataColumn("IDCama");
            DataColumn column2 = new DataColumn("Terminal");
            DataColumn column3 = new DataColumn("Persona");
            DataColumn column5 = new DataColumn("Estado");
            column2.Caption = global::Servicio_IntegracionDravavio.Properties.Resources.FServicio_IntegracionDravavio_Terminal; 
            column4.Caption = global::Servicio_IntegracionDravavio.Properties.Resources.FServicio_IntegracionDravavio_Identificador; 
            column3.Caption = global::Servicio_IntegracionDravavio.Properties.Resources.FServicio_IntegracionDravavio_Persona; 
            column5.Caption = global::Servicio_IntegracionDravavio.Properties.Resources.FServicio_IntegracionDravavio_Estado; 
            // Columns are added in the order Terminal, IDCama, Estado, Persona, which is the order
            // the grid shows them, not the order they were created.
            table.Columns.Add(column2);
            table.Columns.Add(column4);
            table.Columns.Add(column5);
            table.Columns.Add(column3);
            foreach (Servicio_IntegracionDravavio.Terminal_MEDIP medip in this._Servicio.TerminalesConectados)
            {
                DataRow row = table.NewRow();
                row[column4] = medip.IDCama;
                row[column3] = medip.Persona;
                row[column5] = medip.Estado.ToString();
                row[column2] = medip.Recurso;
                table.Rows.Add(row);
            }
            // Replacing the DataSource rebinds the grid, so any row the user had selected is lost.
            this._GridClientes.DataSource = table;
        }

        private void _BVaciarListaMensaejs_Click(object sender, EventArgs e)
        {
            // Only the log is cleared; the terminal grid is redrawn on the next refresh.
            this._DGVMensajes.Rows.Clear();
        }

        public void InsertarMensajeLog(string origen, string destino, string mensaje)
        {
            // At most one row is trimmed per call: at 201 rows the oldest goes and the new one
            // brings it back to 201, so the log never grows past that.
            if (this._DGVMensajes.Rows.Count > 200)
            {
                this._DGVMensajes.Rows.RemoveAt(0);
            }
            int index = this._DGVMensajes.Rows.Add(1);
            // Uses local time, formatted for the current culture.
            this._DGVMensajes.Rows[index].Cells[0].Value = DateTime.Now.ToString();
            this._DGVMensajes.Rows[index].Cells[1].Value = origen;
            this._DGVMensajes.Rows[index].Cells[2].Value = destino;
            this._DGVMensajes.Rows[index].Cells[3].Value = mensaje;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_IntegracionDravavio));
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this._GridClientes = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.LEstado = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._BVaciarListaMensaejs = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._DGVMensajes = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Col_Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Origen = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Destino = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Mensaje = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
            ((System.ComponentModel.ISupportInitialize)(this._GridClientes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVMensajes)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this.LEstado);
            this.PanelCategoria1.Controls.Add(this.kryptonLabel1);
            this.PanelCategoria1.Controls.Add(this._GridClientes);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._DGVMensajes);
            this.PanelCategoria2.Controls.Add(this._BVaciarListaMensaejs);
            // 
            // _GridClientes
            // 
            this._GridClientes.AllowUserToAddRows = false;
            this._GridClientes.AllowUserToDeleteRows = false;
            this._GridClientes.AllowUserToResizeRows = false;
            resources.ApplyResources(this._GridClientes, "_GridClientes");
            this._GridClientes.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._GridClientes.Name = "_GridClientes";
            this._GridClientes.ReadOnly = true;
            this._GridClientes.RowHeadersVisible = false;
            this._GridClientes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // kryptonLabel1
            // 
            resources.ApplyResources(this.kryptonLabel1, "kryptonLabel1");
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Values.Text = resources.GetString("kryptonLabel1.Values.Text");
            // 
            // LEstado
            // 
            resources.ApplyResources(this.LEstado, "LEstado");
            this.LEstado.Name = "LEstado";
            this.LEstado.Values.Text = resources.GetString("LEstado.Values.Text");
            // 
            // _BVaciarListaMensaejs
            // 
            resources.ApplyResources(this._BVaciarListaMensaejs, "_BVaciarListaMensaejs");
            this._BVaciarListaMensaejs.Name = "_BVaciarListaMensaejs";
            this._BVaciarListaMensaejs.Values.Text = resources.GetString("_BVaciarListaMensaejs.Values.Text");
            this._BVaciarListaMensaejs.Click += new System.EventHandler(this._BVaciarListaMensaejs_Click);
            // 
            // _DGVMensajes
            // 
            this._DGVMensajes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Col_Fecha,
            this.Col_Origen,
            this.Col_Destino,
            this.Col_Mensaje});
            resources.ApplyResources(this._DGVMensajes, "_DGVMensajes");
            this._DGVMensajes.Name = "_DGVMensajes";
            this._DGVMensajes.RowHeadersVisible = false;
            // 
            // Col_Fecha
            // 
            resources.ApplyResources(this.Col_Fecha, "Col_Fecha");
            this.Col_Fecha.Name = "Col_Fecha";
            // 
            // Col_Origen
            // 
            resources.ApplyResources(this.Col_Origen, "Col_Origen");
            this.Col_Origen.Name = "Col_Origen";
            // 
            // Col_Destino
            // 
            resources.ApplyResources(this.Col_Destino, "Col_Destino");
            this.Col_Destino.Name = "Col_Destino";
            // 
            // Col_Mensaje
            // 
            this.Col_Mensaje.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Col_Mensaje, "Col_Mensaje");
            this.Col_Mensaje.Name = "Col_Mensaje";
            // 
            // FServicio_IntegracionDravavio
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            pgCategoriaVentana1.Descripcion = null;
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 0;
            pgCategoriaVentana1.Panel = this.PanelCategoria1;
            pgCategoriaVentana1.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
            pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana2.NumPanel = 1;
            pgCategoriaVentana2.Panel = this.PanelCategoria2;
            pgCategoriaVentana2.SoloLectura = false;
            this.Categorias.Add(pgCategoriaVentana1);
            this.Categorias.Add(pgCategoriaVentana2);
            this.Name = "FServicio_IntegracionDravavio";
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
            this.PanelCategoria1.ResumeLayout(false);
            this.PanelCategoria1.PerformLayout();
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
            ((System.ComponentModel.ISupportInitialize)(this._GridClientes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVMensajes)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
