namespace Servicio_Telefonia.Drivers_Lineas
{
    partial class FLineaTest_Configuracion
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FLineaTest_Configuracion));
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonPanel1 = new ComponentFactory.Krypton.Toolkit.KryptonPanel();
            this._BCancelar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BAceptar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._EMensaje = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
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
            // kryptonPanel1
            // 
            this.kryptonPanel1.Controls.Add(this._BCancelar);
            this.kryptonPanel1.Controls.Add(this._BAceptar);
            this.kryptonPanel1.Controls.Add(this._EMensaje);
            this.kryptonPanel1.Controls.Add(this.kryptonLabel1);
            resources.ApplyResources(this.kryptonPanel1, "kryptonPanel1");
            this.kryptonPanel1.Name = "kryptonPanel1";
            // 
            // _BCancelar
            // 
            this._BCancelar.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._BCancelar, "_BCancelar");
            this._BCancelar.Name = "_BCancelar";
            this._BCancelar.Values.Text = resources.GetString("_BCancelar.Values.Text");
            // 
            // _BAceptar
            // 
            this._BAceptar.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._BAceptar, "_BAceptar");
            this._BAceptar.Name = "_BAceptar";
            this._BAceptar.Values.Text = resources.GetString("_BAceptar.Values.Text");
            this._BAceptar.Click += new System.EventHandler(this._BAceptar_Click);
            // 
            // _EMensaje
            // 
            resources.ApplyResources(this._EMensaje, "_EMensaje");
            this._EMensaje.Name = "_EMensaje";
            // 
            // FLineaTest_Configuracion
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.kryptonPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FLineaTest_Configuracion";
            this.Load += new System.EventHandler(this.LineaTest_Configuracion_Load);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonPanel1)).EndInit();
            this.kryptonPanel1.ResumeLayout(false);
            this.kryptonPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonPanel kryptonPanel1;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _EMensaje;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BCancelar;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BAceptar;
    }
}
