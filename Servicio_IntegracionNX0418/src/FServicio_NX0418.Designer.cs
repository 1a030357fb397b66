namespace Servicio_IntegracionNX0418
{
    partial class FServicio_NX0418
    {
        /// <summary> 
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de componentes

        /// <summary> 
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_NX0418));
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this._GridClientes = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Col_ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_IP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_MAC = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Firmware = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Estado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_UltimoMensaje = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Trabajador = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._GridLog = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Col_Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Consola = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Texto = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
            ((System.ComponentModel.ISupportInitialize)(this._GridLog)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._GridClientes);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._GridLog);
            // 
            // _GridClientes
            // 
            this._GridClientes.AllowUserToAddRows = false;
            this._GridClientes.AllowUserToDeleteRows = false;
            this._GridClientes.AllowUserToResizeRows = false;
            this._GridClientes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Col_ID,
            this.Col_IP,
            this.Col_MAC,
            this.Col_Firmware,
            this.Col_Estado,
            this.Col_UltimoMensaje,
            this.Col_Trabajador});
            resources.ApplyResources(this._GridClientes, "_GridClientes");
            this._GridClientes.Name = "_GridClientes";
            this._GridClientes.ReadOnly = true;
            this._GridClientes.RowHeadersVisible = false;
            this._GridClientes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // Col_ID
            // 
            this.Col_ID.FillWeight = 30F;
            resources.ApplyResources(this.Col_ID, "Col_ID");
            this.Col_ID.Name = "Col_ID";
            this.Col_ID.ReadOnly = true;
            // 
            // Col_IP
            // 
            this.Col_IP.FillWeight = 60F;
            resources.ApplyResources(this.Col_IP, "Col_IP");
            this.Col_IP.Name = "Col_IP";
            this.Col_IP.ReadOnly = true;
            // 
            // Col_MAC
            // 
            this.Col_MAC.FillWeight = 60F;
            resources.ApplyResources(this.Col_MAC, "Col_MAC");
            this.Col_MAC.Name = "Col_MAC";
            this.Col_MAC.ReadOnly = true;
            // 
            // Col_Firmware
            // 
            this.Col_Firmware.FillWeight = 40F;
            resources.ApplyResources(this.Col_Firmware, "Col_Firmware");
            this.Col_Firmware.Name = "Col_Firmware";
            this.Col_Firmware.ReadOnly = true;
            // 
            // Col_Estado
            // 
            this.Col_Estado.FillWeight = 60F;
            resources.ApplyResources(this.Col_Estado, "Col_Estado");
            this.Col_Estado.Name = "Col_Estado";
            this.Col_Estado.ReadOnly = true;
            // 
            // Col_UltimoMensaje
            // 
            this.Col_UltimoMensaje.FillWeight = 60F;
            resources.ApplyResources(this.Col_UltimoMensaje, "Col_UltimoMensaje");
            this.Col_UltimoMensaje.Name = "Col_UltimoMensaje";
            this.Col_UltimoMensaje.ReadOnly = true;
            // 
            // Col_Trabajador
            // 
            this.Col_Trabajador.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Col_Trabajador.FillWeight = 104.5966F;
            resources.ApplyResources(this.Col_Trabajador, "Col_Trabajador");
            this.Col_Trabajador.Name = "Col_Trabajador";
            this.Col_Trabajador.ReadOnly = true;
            // 
            // Fecha
            // 
            resources.ApplyResources(this.Fecha, "Fecha");
            this.Fecha.Name = "Fecha";
            this.Fecha.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            this.Column1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // _GridLog
            // 
            this._GridLog.AllowUserToAddRows = false;
            this._GridLog.AllowUserToDeleteRows = false;
            this._GridLog.AllowUserToResizeRows = false;
            this._GridLog.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Col_Fecha,
            this.Col_Consola,
            this.Col_Texto});
            resources.ApplyResources(this._GridLog, "_GridLog");
            this._GridLog.Name = "_GridLog";
            this._GridLog.ReadOnly = true;
            this._GridLog.RowHeadersVisible = false;
            // 
            // Col_Fecha
            // 
            resources.ApplyResources(this.Col_Fecha, "Col_Fecha");
            this.Col_Fecha.Name = "Col_Fecha";
            this.Col_Fecha.ReadOnly = true;
            // 
            // Col_Consola
            // 
            resources.ApplyResources(this.Col_Consola, "Col_Consola");
            this.Col_Consola.Name = "Col_Consola";
            this.Col_Consola.ReadOnly = true;
            // 
            // Col_Texto
            // 
            this.Col_Texto.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Col_Texto, "Col_Texto");
            this.Col_Texto.Name = "Col_Texto";
            this.Col_Texto.ReadOnly = true;
            // 
            // FServicio_NX0418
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
            this.Name = "FServicio_NX0418";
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
            ((System.ComponentModel.ISupportInitialize)(this._GridClientes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridLog)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _GridClientes;
        private System.Windows.Forms.DataGridViewTextBoxColumn Fecha;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _GridLog;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_ID;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_IP;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_MAC;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Firmware;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Estado;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_UltimoMensaje;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Trabajador;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Fecha;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Consola;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Texto;


    }
}
