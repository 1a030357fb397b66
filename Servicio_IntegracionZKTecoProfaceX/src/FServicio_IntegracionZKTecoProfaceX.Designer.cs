namespace Servicio_IntegracionZKTecoProfaceX
{
    partial class FServicio_IntegracionZKTecoProfaceX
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
            PGNucleo.PGVentana.PGCategoriaVentana categoriaDispositivos = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana categoriaLog = new PGNucleo.PGVentana.PGCategoriaVentana();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_IntegracionZKTecoProfaceX));
            this._DGVLog = new PGNucleo.Controles.PGDataGridEnPanel();
            this.C_Log_Date = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Log_SerialNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Log_Message = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._DGVDevice = new PGNucleo.Controles.PGDataGridEnPanel();
            this.C_Dev_SerialNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Dev_Firmware = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Dev_IP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Dev_MAC = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Dev_Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Dev_LastUpdate = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
            ((System.ComponentModel.ISupportInitialize)(this._DGVDevice)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._DGVDevice);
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
            this._DGVLog.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVLog.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.C_Log_Date,
            this.C_Log_SerialNumber,
            this.C_Log_Message});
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
            this._DGVLog.Size = new System.Drawing.Size(858, 620);
            this._DGVLog.SuspenderRepintado = false;
            this._DGVLog.TabIndex = 0;
            this._DGVLog.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._DGVLog_CellClick);
            this._DGVLog.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._DGVLog_CellMouseClick);
            // 
            // C_Log_Date
            // 
            this.C_Log_Date.HeaderText = "Fecha";
            this.C_Log_Date.Name = "C_Log_Date";
            this.C_Log_Date.ReadOnly = true;
            this.C_Log_Date.Width = 120;
            // 
            // C_Log_SerialNumber
            // 
            this.C_Log_SerialNumber.HeaderText = "Número de Serie";
            this.C_Log_SerialNumber.Name = "C_Log_SerialNumber";
            this.C_Log_SerialNumber.ReadOnly = true;
            this.C_Log_SerialNumber.Width = 120;
            // 
            // C_Log_Message
            // 
            this.C_Log_Message.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.C_Log_Message.HeaderText = "Mensaje";
            this.C_Log_Message.Name = "C_Log_Message";
            this.C_Log_Message.ReadOnly = true;
            // 
            // _DGVDevice
            // 
            this._DGVDevice.AllowUserToAddRows = false;
            this._DGVDevice.AllowUserToDeleteRows = false;
            this._DGVDevice.AllowUserToResizeRows = false;
            this._DGVDevice.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVDevice.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.C_Dev_SerialNumber,
            this.C_Dev_Firmware,
            this.C_Dev_IP,
            this.C_Dev_MAC,
            this.C_Dev_Status,
            this.C_Dev_LastUpdate});
            this._DGVDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this._DGVDevice.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVDevice.GridStyles.StyleBackground = (ComponentFactory.Krypton.Toolkit.PaletteBackStyle)47;
            this._DGVDevice.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVDevice.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVDevice.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._DGVDevice.Location = new System.Drawing.Point(0, 0);
            this._DGVDevice.MultiSelect = false;
            this._DGVDevice.Name = "_DGVDevice";
            this._DGVDevice.ReadOnly = true;
            this._DGVDevice.RowHeadersVisible = false;
            this._DGVDevice.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._DGVDevice.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGVDevice.Size = new System.Drawing.Size(858, 620);
            this._DGVDevice.SuspenderRepintado = false;
            this._DGVDevice.TabIndex = 0;
            // 
            // C_Dev_SerialNumber
            // 
            this.C_Dev_SerialNumber.HeaderText = "Número de serie";
            this.C_Dev_SerialNumber.Name = "C_Dev_SerialNumber";
            this.C_Dev_SerialNumber.ReadOnly = true;
            this.C_Dev_SerialNumber.Width = 120;
            // 
            // C_Dev_Firmware
            // 
            this.C_Dev_Firmware.HeaderText = "Firmware";
            this.C_Dev_Firmware.Name = "C_Dev_Firmware";
            this.C_Dev_Firmware.ReadOnly = true;
            this.C_Dev_Firmware.Width = 150;
            // 
            // C_Dev_IP
            // 
            this.C_Dev_IP.HeaderText = "IP";
            this.C_Dev_IP.Name = "C_Dev_IP";
            this.C_Dev_IP.ReadOnly = true;
            // 
            // C_Dev_MAC
            // 
            this.C_Dev_MAC.HeaderText = "MAC";
            this.C_Dev_MAC.Name = "C_Dev_MAC";
            this.C_Dev_MAC.ReadOnly = true;
            // 
            // C_Dev_Status
            // 
            this.C_Dev_Status.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.C_Dev_Status.HeaderText = "Estado";
            this.C_Dev_Status.Name = "C_Dev_Status";
            this.C_Dev_Status.ReadOnly = true;
            // 
            // C_Dev_LastUpdate
            // 
            this.C_Dev_LastUpdate.HeaderText = "Ultima actualización";
            this.C_Dev_LastUpdate.Name = "C_Dev_LastUpdate";
            this.C_Dev_LastUpdate.ReadOnly = true;
            this.C_Dev_LastUpdate.Width = 150;
            // 
            // FServicio_IntegracionZKTecoProfaceX
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            categoriaDispositivos.Descripcion = "Muestra los dispositivos ZKTeco_ProfaceX registrados en el sistema";
            categoriaDispositivos.IncluirTituloEnDescripcion = true;
            categoriaDispositivos.NumPanel = 0;
            categoriaDispositivos.Panel = this.PanelCategoria1;
            categoriaDispositivos.SoloLectura = false;
            categoriaDispositivos.Titulo = "Dispositivos";
            categoriaLog.Descripcion = "Muestra, en tiempo real, el estado del sistema así como los mensajes intercambiados con los dispositivos";
            categoriaLog.IncluirTituloEnDescripcion = true;
            categoriaLog.NumPanel = 1;
            categoriaLog.Panel = this.PanelCategoria2;
            categoriaLog.SoloLectura = false;
            categoriaLog.Titulo = "Log";
            this.Categorias.Add(categoriaDispositivos);
            this.Categorias.Add(categoriaLog);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FServicio_IntegracionZKTecoProfaceX";
            this.Text = "FServicio_IntegracionZKTecoProfaceX";
            this.Titulo = "FServicio_IntegracionZKTecoProfaceX";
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
            ((System.ComponentModel.ISupportInitialize)(this._DGVDevice)).EndInit();
            this.ResumeLayout(false);
        }

        private PGNucleo.Controles.PGDataGridEnPanel _DGVLog;
        private PGNucleo.Controles.PGDataGridEnPanel _DGVDevice;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Log_Date;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Log_SerialNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Log_Message;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Dev_SerialNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Dev_Firmware;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Dev_IP;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Dev_MAC;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Dev_Status;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Dev_LastUpdate;
    }
}
