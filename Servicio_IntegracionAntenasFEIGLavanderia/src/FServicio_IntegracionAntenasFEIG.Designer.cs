namespace Servicio_IntegracionAntenasFEIGLavanderia
{
    partial class FServicio_IntegracionAntenasFEIG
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

        private void InitializeComponent()
        {
            PGNucleo.PGVentana.PGCategoriaVentana categoriaLog = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana categoriaConcentradores = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana categoriaAntenas = new PGNucleo.PGVentana.PGCategoriaVentana();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_IntegracionAntenasFEIG));
            this._DGVLog = new PGNucleo.Controles.PGDataGridEnPanel();
            this._CLogFecha = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CLogMensaje = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._DGVConcentradores = new PGNucleo.Controles.PGDataGridEnPanel();
            this._CConID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CConNumSerie = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CConDirIP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CConEstado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CConUltimaComunicacion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CConObservaciones = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._DGVAntenas = new PGNucleo.Controles.PGDataGridEnPanel();
            this._CAntID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CAntIDConcentrador = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CAntNumConexion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CAntNumSerie = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CAntPotencia = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CAntEstado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CAntUltimoMsj = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._CAntObservaciones = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).BeginInit();
            this.PanelCategoria1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).BeginInit();
            this.PanelCategoria2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).BeginInit();
            this.PanelCategoria3.SuspendLayout();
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
            ((System.ComponentModel.ISupportInitialize)(this._DGVConcentradores)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVAntenas)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._DGVLog);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._DGVConcentradores);
            // 
            // PanelCategoria3
            // 
            this.PanelCategoria3.Controls.Add(this._DGVAntenas);
            // 
            // _DGVLog
            // 
            this._DGVLog.AllowUserToAddRows = false;
            this._DGVLog.AllowUserToDeleteRows = false;
            this._DGVLog.AllowUserToResizeRows = false;
            this._DGVLog.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVLog.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._CLogFecha,
            this._CLogMensaje});
            this._DGVLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this._DGVLog.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVLog.GridStyles.StyleBackground = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)47;
            this._DGVLog.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVLog.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVLog.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVLog.Location = new System.Drawing.Point(0, 0);
            this._DGVLog.MultiSelect = false;
            this._DGVLog.Name = "_DGVLog";
            this._DGVLog.ReadOnly = true;
            this._DGVLog.RowHeadersVisible = false;
            this._DGVLog.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._DGVLog.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVLog.Size = new System.Drawing.Size(844, 620);
            this._DGVLog.SuspenderRepintado = false;
            this._DGVLog.TabIndex = 0;
            // 
            // _CLogFecha
            // 
            this._CLogFecha.HeaderText = "Fecha";
            this._CLogFecha.Name = "_CLogFecha";
            this._CLogFecha.ReadOnly = true;
            this._CLogFecha.Width = 150;
            // 
            // _CLogMensaje
            // 
            this._CLogMensaje.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._CLogMensaje.HeaderText = "Mensaje";
            this._CLogMensaje.Name = "_CLogMensaje";
            this._CLogMensaje.ReadOnly = true;
            // 
            // _DGVConcentradores
            // 
            this._DGVConcentradores.AllowUserToAddRows = false;
            this._DGVConcentradores.AllowUserToDeleteRows = false;
            this._DGVConcentradores.AllowUserToResizeRows = false;
            this._DGVConcentradores.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVConcentradores.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._CConID,
            this._CConNumSerie,
            this._CConDirIP,
            this._CConEstado,
            this._CConUltimaComunicacion,
            this._CConObservaciones});
            this._DGVConcentradores.Dock = System.Windows.Forms.DockStyle.Fill;
            this._DGVConcentradores.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVConcentradores.GridStyles.StyleBackground = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)47;
            this._DGVConcentradores.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVConcentradores.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVConcentradores.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVConcentradores.Location = new System.Drawing.Point(0, 0);
            this._DGVConcentradores.MultiSelect = false;
            this._DGVConcentradores.Name = "_DGVConcentradores";
            this._DGVConcentradores.ReadOnly = true;
            this._DGVConcentradores.RowHeadersVisible = false;
            this._DGVConcentradores.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._DGVConcentradores.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVConcentradores.Size = new System.Drawing.Size(844, 620);
            this._DGVConcentradores.SuspenderRepintado = false;
            this._DGVConcentradores.TabIndex = 1;
            // 
            // _CConID
            // 
            this._CConID.HeaderText = "ID Concentrador";
            this._CConID.Name = "_CConID";
            this._CConID.ReadOnly = true;
            this._CConID.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CConID.Width = 100;
            // 
            // _CConNumSerie
            // 
            this._CConNumSerie.HeaderText = "N.Serie.";
            this._CConNumSerie.Name = "_CConNumSerie";
            this._CConNumSerie.ReadOnly = true;
            this._CConNumSerie.Width = 75;
            // 
            // _CConDirIP
            // 
            this._CConDirIP.HeaderText = "IP";
            this._CConDirIP.Name = "_CConcDirIP";
            this._CConDirIP.ReadOnly = true;
            this._CConDirIP.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CConDirIP.Width = 150;
            // 
            // _CConEstado
            // 
            this._CConEstado.HeaderText = "Estado";
            this._CConEstado.Name = "_ConcEstado";
            this._CConEstado.ReadOnly = true;
            this._CConEstado.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CConEstado.Width = 150;
            // 
            // _CConUltimaComunicacion
            // 
            this._CConUltimaComunicacion.HeaderText = "Última comunicación";
            this._CConUltimaComunicacion.Name = "_CConUltimaComunicacion";
            this._CConUltimaComunicacion.ReadOnly = true;
            this._CConUltimaComunicacion.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CConUltimaComunicacion.Width = 150;
            // 
            // _CConObservaciones
            // 
            this._CConObservaciones.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._CConObservaciones.HeaderText = "Observaciones";
            this._CConObservaciones.Name = "_CConObservaciones";
            this._CConObservaciones.ReadOnly = true;
            this._CConObservaciones.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _DGVAntenas
            // 
            this._DGVAntenas.AllowUserToAddRows = false;
            this._DGVAntenas.AllowUserToDeleteRows = false;
            this._DGVAntenas.AllowUserToResizeRows = false;
            this._DGVAntenas.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVAntenas.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._CAntID,
            this._CAntIDConcentrador,
            this._CAntNumConexion,
            this._CAntNumSerie,
            this._CAntPotencia,
            this._CAntEstado,
            this._CAntUltimoMsj,
            this._CAntObservaciones});
            this._DGVAntenas.Dock = System.Windows.Forms.DockStyle.Fill;
            this._DGVAntenas.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVAntenas.GridStyles.StyleBackground = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)47;
            this._DGVAntenas.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVAntenas.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVAntenas.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVAntenas.Location = new System.Drawing.Point(0, 0);
            this._DGVAntenas.MultiSelect = false;
            this._DGVAntenas.Name = "_DGVAntenas";
            this._DGVAntenas.ReadOnly = true;
            this._DGVAntenas.RowHeadersVisible = false;
            this._DGVAntenas.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._DGVAntenas.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVAntenas.Size = new System.Drawing.Size(844, 620);
            this._DGVAntenas.SuspenderRepintado = false;
            this._DGVAntenas.TabIndex = 1;
            // 
            // _CAntID
            // 
            this._CAntID.HeaderText = "ID Antena";
            this._CAntID.Name = "_CAntID";
            this._CAntID.ReadOnly = true;
            this._CAntID.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CAntID.Width = 100;
            // 
            // _CAntIDConcentrador
            // 
            this._CAntIDConcentrador.HeaderText = "ID Concentrador";
            this._CAntIDConcentrador.Name = "_CAntIDConcentrador";
            this._CAntIDConcentrador.ReadOnly = true;
            this._CAntIDConcentrador.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CAntIDConcentrador.Width = 100;
            // 
            // _CAntNumConexion
            // 
            this._CAntNumConexion.HeaderText = "Nº Conexión";
            this._CAntNumConexion.Name = "_CAntNumConexion";
            this._CAntNumConexion.ReadOnly = true;
            this._CAntNumConexion.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CAntNumConexion.Width = 100;
            // 
            // _CAntNumSerie
            // 
            this._CAntNumSerie.HeaderText = "Num. Serie";
            this._CAntNumSerie.Name = "_CAntNumSerie";
            this._CAntNumSerie.ReadOnly = true;
            this._CAntNumSerie.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CAntNumSerie.Width = 75;
            // 
            // _CAntPotencia
            // 
            this._CAntPotencia.HeaderText = "Potencia";
            this._CAntPotencia.Name = "_CAntPotencia";
            this._CAntPotencia.ReadOnly = true;
            this._CAntPotencia.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CAntPotencia.Width = 75;
            // 
            // _CAntEstado
            // 
            this._CAntEstado.HeaderText = "Estado";
            this._CAntEstado.Name = "_CAntEstado";
            this._CAntEstado.ReadOnly = true;
            this._CAntEstado.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CAntEstado.Width = 150;
            // 
            // _CAntUltimoMsj
            // 
            this._CAntUltimoMsj.HeaderText = "Último mensaje";
            this._CAntUltimoMsj.Name = "_CAntUltimoMsj";
            this._CAntUltimoMsj.ReadOnly = true;
            this._CAntUltimoMsj.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this._CAntUltimoMsj.Width = 150;
            // 
            // _CAntObservaciones
            // 
            this._CAntObservaciones.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._CAntObservaciones.HeaderText = "Observaciones";
            this._CAntObservaciones.Name = "_CAntObservaciones";
            this._CAntObservaciones.ReadOnly = true;
            this._CAntObservaciones.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // FServicio_IntegracionAntenasFEIG
            // 
            categoriaLog.Descripcion = null;
            categoriaLog.IncluirTituloEnDescripcion = true;
            categoriaLog.NumPanel = 0;
            categoriaLog.Panel = this.PanelCategoria1;
            categoriaLog.SoloLectura = false;
            categoriaLog.Titulo = "Log";
            categoriaConcentradores.Descripcion = null;
            categoriaConcentradores.IncluirTituloEnDescripcion = true;
            categoriaConcentradores.NumPanel = 1;
            categoriaConcentradores.Panel = this.PanelCategoria2;
            categoriaConcentradores.SoloLectura = false;
            categoriaConcentradores.Titulo = "Concentradores";
            categoriaAntenas.Descripcion = null;
            categoriaAntenas.IncluirTituloEnDescripcion = true;
            categoriaAntenas.NumPanel = 2;
            categoriaAntenas.Panel = this.PanelCategoria3;
            categoriaAntenas.SoloLectura = false;
            categoriaAntenas.Titulo = "Antenas";
            this.Categorias.Add(categoriaLog);
            this.Categorias.Add(categoriaConcentradores);
            this.Categorias.Add(categoriaAntenas);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FServicio_IntegracionAntenasFEIG";
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
            this.PanelCategoria1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).EndInit();
            this.PanelCategoria2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).EndInit();
            this.PanelCategoria3.ResumeLayout(false);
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
            ((System.ComponentModel.ISupportInitialize)(this._DGVConcentradores)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVAntenas)).EndInit();
            this.ResumeLayout(false);
        }

        private PGNucleo.Controles.PGDataGridEnPanel _DGVLog;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CLogFecha;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CLogMensaje;
        private PGNucleo.Controles.PGDataGridEnPanel _DGVConcentradores;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CConID;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CConNumSerie;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CConDirIP;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CConEstado;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CConUltimaComunicacion;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CConObservaciones;
        private PGNucleo.Controles.PGDataGridEnPanel _DGVAntenas;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CAntID;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CAntIDConcentrador;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CAntNumConexion;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CAntNumSerie;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CAntPotencia;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CAntEstado;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CAntUltimoMsj;
        private System.Windows.Forms.DataGridViewTextBoxColumn _CAntObservaciones;
    }
}
