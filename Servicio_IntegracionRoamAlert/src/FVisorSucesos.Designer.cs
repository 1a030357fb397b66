namespace Servicio_IntegracionRoamAlert
{
    partial class FVisorSucesos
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
            this._DGVLog = new PGNucleo.Controles.PGDataGridEnPanel();
            this.C_Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Dispositivo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.C_Mensaje = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this._DGVLog)).BeginInit();
            this.SuspendLayout();
            // 
            // _DGVLog
            // 
            this._DGVLog.AllowUserToAddRows = false;
            this._DGVLog.AllowUserToDeleteRows = false;
            this._DGVLog.AllowUserToResizeRows = false;
            this._DGVLog.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGVLog.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.C_Fecha,
            this.C_Dispositivo,
            this.C_Mensaje});
            this._DGVLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this._DGVLog.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._DGVLog.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundCustom1;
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
            this._DGVLog.Size = new System.Drawing.Size(566, 980);
            this._DGVLog.SuspenderRepintado = false;
            this._DGVLog.TabIndex = 0;
            // 
            // C_Fecha
            // 
            this.C_Fecha.HeaderText = "Fecha";
            this.C_Fecha.Name = "C_Fecha";
            this.C_Fecha.ReadOnly = true;
            this.C_Fecha.Width = 150;
            // 
            // C_Dispositivo
            // 
            this.C_Dispositivo.HeaderText = "Dispositivo";
            this.C_Dispositivo.Name = "C_Dispositivo";
            this.C_Dispositivo.ReadOnly = true;
            // 
            // C_Mensaje
            // 
            this.C_Mensaje.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.C_Mensaje.HeaderText = "Mensaje";
            this.C_Mensaje.Name = "C_Mensaje";
            this.C_Mensaje.ReadOnly = true;
            // 
            // FVisorSucesos
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 980);
            this.Controls.Add(this._DGVLog);
            this.Name = "FVisorSucesos";
            this.Text = "Visor de sucesos de programación de antenas";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FVisorSucesos_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this._DGVLog)).EndInit();
            this.ResumeLayout(false);

        }

        private PGNucleo.Controles.PGDataGridEnPanel _DGVLog;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Fecha;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Dispositivo;
        private System.Windows.Forms.DataGridViewTextBoxColumn C_Mensaje;
    }
}
