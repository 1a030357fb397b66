/*
 * Shows each Modbus device held by the service in a read-only grid of ID, IP and connection state.
 * A timer started in the constructor fires every 5000 ms. Each tick updates or adds one row per
 * device, matched by the ID in the first column, and removes rows whose ID no longer has a device.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using ComponentFactory.Krypton.Toolkit;
using PGNucleo;

namespace Servicio_IntegracionTronic
{
    /// <summary>
    /// FServicio
    /// </summary>
    public class FServicio_IntegracionTronic : PGVentanaServicio
    {
        private System.ComponentModel.IContainer components;
        private KryptonDataGridView LVEstadoIP;
        private System.Windows.Forms.Timer timer1;
        private DataGridViewTextBoxColumn CID;
        private DataGridViewTextBoxColumn CIP;
        private DataGridViewTextBoxColumn CConexion;

        public FServicio_IntegracionTronic()
        {
            InitializeComponent();
            // The timer can only be started after InitializeComponent has created it.
            timer1.Start();
        }

        /// <summary>
        /// Runs on the UI thread and reads IP and Estado from the devices while their worker
        /// threads keep running.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            Servicio_IntegracionTronic servicio = Servicio as Servicio_IntegracionTronic;
            // Actualizamos o añadimos las conexiones Tronic actuales
            foreach (DispositivoModBus dispModbus in servicio.Automatas)
            {
                int nfilaModbus = -1;
                for (int i = 0; i < LVEstadoIP.RowCount; i++)
                {
                    // The cast to int holds because rows are only added below, with the int ID in
                    // the first cell.
                    if ((int)LVEstadoIP.Rows[i].Cells[0].Value == dispModbus.ID)
                    {
                        nfilaModbus = i;
                        break;
                    }
                }
                if (nfilaModbus != -1)
                {
                    LVEstadoIP.Rows[nfilaModbus].Cells[1].Value = dispModbus.IP;
                    LVEstadoIP.Rows[nfilaModbus].Cells[2].Value = dispModbus.Estado;
                }
                else
                {
                    LVEstadoIP.Rows.Add(new object[]{
                        dispModbus.ID,
                        dispModbus.IP,
                        dispModbus.Estado,
                    });
                }
            }
            // Borramos las desconectadas
            for (int i = 0; i < LVEstadoIP.RowCount; i++)
            {
                int encontrado = -1;
                foreach (DispositivoModBus dispModbus in servicio.Automatas)
                {
                    if ((int)LVEstadoIP.Rows[i].Cells[0].Value == dispModbus.ID)
                    {
                        encontrado = i;
                        break;
                    }
                }
                if (encontrado == -1)
                {
                    // The return ends the tick after the first stale row is removed, so each tick
                    // removes at most one row and any other stale rows go on later ticks.
                    LVEstadoIP.Rows.RemoveAt(i);
                    return;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_IntegracionTronic));
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this.LVEstadoIP = new KryptonDataGridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.CID = new DataGridViewTextBoxColumn();
            this.CIP = new DataGridViewTextBoxColumn();
            this.CConexion = new DataGridViewTextBoxColumn();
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
            ((System.ComponentModel.ISupportInitialize)(this.LVEstadoIP)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this.LVEstadoIP);
            // 
            // LVEstadoIP
            // 
            this.LVEstadoIP.AllowUserToAddRows = false;
            this.LVEstadoIP.AllowUserToDeleteRows = false;
            this.LVEstadoIP.Columns.AddRange(new DataGridViewColumn[] {
                this.CID,
                this.CIP,
                this.CConexion});
            resources.ApplyResources(this.LVEstadoIP, "LVEstadoIP");
            this.LVEstadoIP.Name = "LVEstadoIP";
            this.LVEstadoIP.ReadOnly = true;
            this.LVEstadoIP.RowHeadersVisible = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 5000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // CID
            // 
            resources.ApplyResources(this.CID, "CID");
            this.CID.Name = "CID";
            this.CID.ReadOnly = true;
            // 
            // CIP
            // 
            resources.ApplyResources(this.CIP, "CIP");
            this.CIP.Name = "CIP";
            this.CIP.ReadOnly = true;
            // 
            // CConexion
            // 
            this.CConexion.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.CConexion, "CConexion");
            this.CConexion.Name = "CConexion";
            this.CConexion.ReadOnly = true;
            // 
            // FServicio_IntegracionTronic
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 0;
            pgCategoriaVentana1.Panel = this.PanelCategoria1;
            pgCategoriaVentana1.SoloLectura = false;
            this.Categorias.Add(pgCategoriaVentana1);
            this.Name = "FServicio_IntegracionTronic";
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
            ((System.ComponentModel.ISupportInitialize)(this.LVEstadoIP)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
