namespace Servicio_Telefonia
{
	partial class FNuevaLinea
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
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido de este método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FNuevaLinea));
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._CBTipoLinea = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._EExtension = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this._BCrearLinea = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BCancelar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BConfigurar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            ((System.ComponentModel.ISupportInitialize)(this._CBTipoLinea)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).BeginInit();
            this.kryptonPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // kryptonLabel1
            // 
            resources.ApplyResources(this.kryptonLabel1, "kryptonLabel1");
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Values.Text = resources.GetString("kryptonLabel1.Values.Text");
            // 
            // _CBTipoLinea
            // 
            this._CBTipoLinea.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._CBTipoLinea.DropDownWidth = 186;
            resources.ApplyResources(this._CBTipoLinea, "_CBTipoLinea");
            this._CBTipoLinea.Name = "_CBTipoLinea";
            this._CBTipoLinea.SelectedIndexChanged += new System.EventHandler(this._CBTipoLinea_SelectedIndexChanged);
            // 
            // kryptonLabel2
            // 
            resources.ApplyResources(this.kryptonLabel2, "kryptonLabel2");
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Values.Text = resources.GetString("kryptonLabel2.Values.Text");
            // 
            // _EExtension
            // 
            resources.ApplyResources(this._EExtension, "_EExtension");
            this._EExtension.Name = "_EExtension";
            // 
            // _BCrearLinea
            // 
            resources.ApplyResources(this._BCrearLinea, "_BCrearLinea");
            this._BCrearLinea.Name = "_BCrearLinea";
            this._BCrearLinea.Values.Text = resources.GetString("_BCrearLinea.Values.Text");
            this._BCrearLinea.Click += new System.EventHandler(this._BCrearLinea_Click);
            // 
            // _BCancelar
            // 
            this._BCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._BCancelar, "_BCancelar");
            this._BCancelar.Name = "_BCancelar";
            this._BCancelar.Values.Text = resources.GetString("_BCancelar.Values.Text");
            this._BCancelar.Click += new System.EventHandler(this._BCancelar_Click);
            // 
            // _BConfigurar
            // 
            resources.ApplyResources(this._BConfigurar, "_BConfigurar");
            this._BConfigurar.Name = "_BConfigurar";
            this._BConfigurar.Values.Text = resources.GetString("_BConfigurar.Values.Text");
            this._BConfigurar.Click += new System.EventHandler(this._BConfigurar_Click);
            // 
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this._EExtension);
            this.kryptonPanel1.Controls.Add(this._BConfigurar);
            this.kryptonPanel1.Controls.Add(this.kryptonLabel1);
            this.kryptonPanel1.Controls.Add(this._BCancelar);
            this.kryptonPanel1.Controls.Add(this._CBTipoLinea);
            this.kryptonPanel1.Controls.Add(this._BCrearLinea);
            this.kryptonPanel1.Controls.Add(this.kryptonLabel2);
            resources.ApplyResources(this.kryptonPanel1, "kryptonPanel1");
            this.kryptonPanel1.Name = "kryptonPanel1";
            // 
            // FNuevaLinea
            // 
            this.AcceptButton = this._BCrearLinea;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._BCancelar;
            this.Controls.Add(this.kryptonPanel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FNuevaLinea";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.FNuevaLinea_Load);
            ((System.ComponentModel.ISupportInitialize)(this._CBTipoLinea)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
		private ComponentFactory.Krypton.Toolkit.KryptonComboBox _CBTipoLinea;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EExtension;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BCrearLinea;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BCancelar;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BConfigurar;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
	}
}
