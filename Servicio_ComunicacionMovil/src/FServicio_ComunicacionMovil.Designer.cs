namespace Servicio_ComunicacionMovil
{
    partial class FServicio_ComunicacionMovil
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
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
        /// Método necesario para admitir el Diseñador.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_ComunicacionMovil));
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this._DGVLog = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Col_Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_IDRecurso = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Identificador = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Nombre = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_IP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Mensaje = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._DGVDispositivos = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.C_Disp_IDRecurso = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Disp_Identificador = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Disp_Nombre = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Disp_IP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Disp_SipPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Disp_Estado = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this.C_Disp_Usuario = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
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
            ((System.ComponentModel.ISupportInitialize)(this._DGVLog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVDispositivos)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._DGVDispositivos);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._DGVLog);
            // 
            // _DGVLog
            // 
            this._DGVLog.AllowUserToAddRows = false;
            this._DGVLog.AllowUserToDeleteRows = false;
            this._DGVLog.AllowUserToResizeRows = false;
            this._DGVLog.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Col_Fecha,
            this.Col_IDRecurso,
            this.Col_Identificador,
            this.Col_Nombre,
            this.Col_IP,
            this.Col_Mensaje});
            resources.ApplyResources(this._DGVLog, "_DGVLog");
            this._DGVLog.Name = "_DGVLog";
            this._DGVLog.ReadOnly = true;
            this._DGVLog.RowHeadersVisible = false;
            this._DGVLog.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // Col_Fecha
            // 
            resources.ApplyResources(this.Col_Fecha, "Col_Fecha");
            this.Col_Fecha.Name = "Col_Fecha";
            this.Col_Fecha.ReadOnly = true;
            this.Col_Fecha.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Col_IDRecurso
            // 
            resources.ApplyResources(this.Col_IDRecurso, "Col_IDRecurso");
            this.Col_IDRecurso.Name = "Col_IDRecurso";
            this.Col_IDRecurso.ReadOnly = true;
            this.Col_IDRecurso.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Col_Identificador
            // 
            resources.ApplyResources(this.Col_Identificador, "Col_Identificador");
            this.Col_Identificador.Name = "Col_Identificador";
            this.Col_Identificador.ReadOnly = true;
            this.Col_Identificador.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Col_Nombre
            // 
            resources.ApplyResources(this.Col_Nombre, "Col_Nombre");
            this.Col_Nombre.Name = "Col_Nombre";
            this.Col_Nombre.ReadOnly = true;
            this.Col_Nombre.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Col_IP
            // 
            resources.ApplyResources(this.Col_IP, "Col_IP");
            this.Col_IP.Name = "Col_IP";
            this.Col_IP.ReadOnly = true;
            this.Col_IP.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Col_Mensaje
            // 
            this.Col_Mensaje.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Col_Mensaje, "Col_Mensaje");
            this.Col_Mensaje.Name = "Col_Mensaje";
            this.Col_Mensaje.ReadOnly = true;
            this.Col_Mensaje.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // _DGVDispositivos
            // 
            this._DGVDispositivos.AllowUserToAddRows = false;
            this._DGVDispositivos.AllowUserToDeleteRows = false;
            this._DGVDispositivos.AllowUserToResizeRows = false;
            this._DGVDispositivos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.C_Disp_IDRecurso,
            this.C_Disp_Identificador,
            this.C_Disp_Nombre,
            this.C_Disp_IP,
            this.C_Disp_SipPort,
            this.C_Disp_Estado,
            this.C_Disp_Usuario});
            resources.ApplyResources(this._DGVDispositivos, "_DGVDispositivos");
            this._DGVDispositivos.Name = "_DGVDispositivos";
            this._DGVDispositivos.ReadOnly = true;
            this._DGVDispositivos.RowHeadersVisible = false;
            this._DGVDispositivos.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            // 
            // C_Disp_IDRecurso
            // 
            resources.ApplyResources(this.C_Disp_IDRecurso, "C_Disp_IDRecurso");
            this.C_Disp_IDRecurso.Name = "C_Disp_IDRecurso";
            this.C_Disp_IDRecurso.ReadOnly = true;
            this.C_Disp_IDRecurso.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // C_Disp_Identificador
            // 
            resources.ApplyResources(this.C_Disp_Identificador, "C_Disp_Identificador");
            this.C_Disp_Identificador.Name = "C_Disp_Identificador";
            this.C_Disp_Identificador.ReadOnly = true;
            this.C_Disp_Identificador.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // C_Disp_Nombre
            // 
            resources.ApplyResources(this.C_Disp_Nombre, "C_Disp_Nombre");
            this.C_Disp_Nombre.Name = "C_Disp_Nombre";
            this.C_Disp_Nombre.ReadOnly = true;
            this.C_Disp_Nombre.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // C_Disp_IP
            // 
            resources.ApplyResources(this.C_Disp_IP, "C_Disp_IP");
            this.C_Disp_IP.Name = "C_Disp_IP";
            this.C_Disp_IP.ReadOnly = true;
            this.C_Disp_IP.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // C_Disp_SipPort
            // 
            resources.ApplyResources(this.C_Disp_SipPort, "C_Disp_SipPort");
            this.C_Disp_SipPort.Name = "C_Disp_SipPort";
            this.C_Disp_SipPort.ReadOnly = true;
            // 
            // C_Disp_Estado
            // 
            resources.ApplyResources(this.C_Disp_Estado, "C_Disp_Estado");
            this.C_Disp_Estado.Name = "C_Disp_Estado";
            this.C_Disp_Estado.ReadOnly = true;
            // 
            // C_Disp_Usuario
            // 
            this.C_Disp_Usuario.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.C_Disp_Usuario, "C_Disp_Usuario");
            this.C_Disp_Usuario.Name = "C_Disp_Usuario";
            this.C_Disp_Usuario.ReadOnly = true;
            // 
            // FServicio_ComunicacionMovil
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 0;
            pgCategoriaVentana1.Panel = this.PanelCategoria1;
            pgCategoriaVentana1.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
            pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana2.NumPanel = 1;
            pgCategoriaVentana2.Panel = this.PanelCategoria2;
            pgCategoriaVentana2.SoloLectura = false;
            this.Categorias.Add(pgCategoriaVentana1);
            this.Categorias.Add(pgCategoriaVentana2);
            this.Name = "FServicio_ComunicacionMovil";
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
            ((System.ComponentModel.ISupportInitialize)(this._DGVLog)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVDispositivos)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGVLog;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Fecha;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_IDRecurso;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Identificador;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Nombre;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_IP;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Mensaje;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGVDispositivos;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Disp_IDRecurso;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Disp_Identificador;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Disp_Nombre;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Disp_IP;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Disp_SipPort;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn C_Disp_Estado;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn C_Disp_Usuario;
    }
}
