/*
 * Shows two capped text logs, one for events and one for alarms, each in a one-column grid on the
 * first two category panels of the base service window. Other threads write through
 * NotificadorInterfaz, which runs each call on the window's UI thread with Invoke. The window then
 * drops the oldest rows and appends the new text under a lock. Errors at either step are logged,
 * not rethrown.
 */
using ComponentFactory.Krypton.Toolkit;
using PAComun;
using PGNucleo;
using PGNucleo.PGVentana;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Servicio_IntegracionASCOM
{
    public class FServicio_IntegracionASCOM : PGVentanaServicio
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Puts _ListaEventos on PanelCategoria1 and _ListaAlarmas on PanelCategoria2, and
        /// registers two categories with NumPanel 0 and 1 for those panels. The BeginInit/EndInit
        /// pairs let the grids and panels apply their settings together.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_IntegracionASCOM));
            PGCategoriaVentana pgCategoriaVentana1 = new PGCategoriaVentana();
            PGCategoriaVentana pgCategoriaVentana2 = new PGCategoriaVentana();
            this._ListaEventos = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._ListaAlarmas = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
            ((System.ComponentModel.ISupportInitialize)(this._ListaEventos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ListaAlarmas)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._ListaEventos);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._ListaAlarmas);
            // 
            // _ListaEventos
            // 
            this._ListaEventos.AllowUserToAddRows = false;
            this._ListaEventos.AllowUserToDeleteRows = false;
            this._ListaEventos.AllowUserToResizeRows = false;
            this._ListaEventos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1});
            resources.ApplyResources(this._ListaEventos, "_ListaEventos");
            this._ListaEventos.Name = "_ListaEventos";
            this._ListaEventos.RowHeadersVisible = false;
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            // 
            // _ListaAlarmas
            // 
            this._ListaAlarmas.AllowUserToAddRows = false;
            this._ListaAlarmas.AllowUserToDeleteRows = false;
            this._ListaAlarmas.AllowUserToResizeRows = false;
            this._ListaAlarmas.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1});
            resources.ApplyResources(this._ListaAlarmas, "_ListaAlarmas");
            this._ListaAlarmas.Name = "_ListaAlarmas";
            this._ListaAlarmas.RowHeadersVisible = false;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // 
            // pgCategoriaVentana1
            // 
            pgCategoriaVentana1.Descripcion = null;
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 0;
            pgCategoriaVentana1.Panel = this.PanelCategoria1;
            pgCategoriaVentana1.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            // 
            // pgCategoriaVentana2
            // 
            pgCategoriaVentana2.Descripcion = null;
            pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana2.NumPanel = 1;
            pgCategoriaVentana2.Panel = this.PanelCategoria2;
            pgCategoriaVentana2.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
            this.Categorias.Add(pgCategoriaVentana1);
            this.Categorias.Add(pgCategoriaVentana2);
            this.Name = "FServicio_IntegracionASCOM";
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
            ((System.ComponentModel.ISupportInitialize)(this._ListaEventos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ListaAlarmas)).EndInit();
            this.ResumeLayout(false);
        }
        public FServicio_IntegracionASCOM()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Row cap for the event grid. With 255, once the grid holds 255 rows, each new entry first
        /// removes row 0, so the count stays at 255.
        /// </summary>
        int _NumMaximoEventos = 255;
        int _NumMaximoAlarmas = 255;
        public void SetEvento(string texto)
        {
            try
            {
                // The lock keeps the trim and the add together for any caller that locks on this
                // window.
                lock (this)
                {
                    // Aseguramos que no se supere el número máximo de eventos
                    while (_NumMaximoEventos <= _ListaEventos.Rows.Count)
                    {
                        // Row 0 is the oldest entry, because new rows are always appended at the
                        // end.
                        _ListaEventos.Rows.RemoveAt(0);
                    }

                    // Añadimos una nueva fila
                    int newRow = _ListaEventos.Rows.Add();

                    // Asignamos el texto a la primera celda, asegurándonos de usar DataGridViewCell.Value
                    _ListaEventos.Rows[newRow].Cells[0].Value = texto;
                }
            }
            catch (Exception z)
            {
                PGLog.LogError("Error", z);
            }

        }

        /// <summary>
        /// Works like SetEvento, but on the alarm grid with its own cap.
        /// </summary>
        public void SetAlarma(string texto)
        {
            try
            {
                lock (this)
                {
                    // Aseguramos que no se supere el número máximo de alarmas
                    while (_NumMaximoAlarmas <= _ListaAlarmas.Rows.Count)
                    {
                        _ListaAlarmas.Rows.RemoveAt(0);
                    }

                    // Añadimos una nueva fila
                    int newRow = _ListaAlarmas.Rows.Add();

                    // Asignamos el texto a la primera celda, usando DataGridViewCell.Value
                    _ListaAlarmas.Rows[newRow].Cells[0].Value = texto;
                }
            }
            catch (Exception z)
            {
                PGLog.LogError("Error", z);
            }
        }

        private KryptonDataGridView _ListaEventos;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private KryptonDataGridView _ListaAlarmas;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    }

    /// <summary>
    /// A null window makes both methods do nothing.
    /// </summary>
    internal class NotificadorInterfaz
    {
        FServicio_IntegracionASCOM _Ventana;
        public NotificadorInterfaz(FServicio_IntegracionASCOM ventana)
        {
            _Ventana = ventana;
        }

        public void SetEvento(string texto)
        {
            if (_Ventana != null)
            {
                try
                {
                    // Invoke blocks the caller until the UI thread has run SetEvento. If the
                    // window has no handle or is disposed, Invoke throws, and the error is logged
                    // here.
                    _Ventana.Invoke((Action)(() => _Ventana.SetEvento(texto)));
                }
                catch (Exception z)
                {
                    PGLog.LogError("Error SetEvento", z);
                }
            }
        }

        public void SetAlarma(string texto)
        {
            if (_Ventana != null)
            {
                try
                {
                    _Ventana.Invoke((Action)(() => _Ventana.SetAlarma(texto)));
                }
                catch (Exception z)
                {
                    PGLog.LogError("Error SetAlarma", z);
                }
            }
        }
    }
}
