/*
 * Form for the service window. The constructor runs InitializeComponent, which applies this form's
 * resources. It brackets that setup with BeginInit and EndInit on the twenty PanelCategoria panels
 * and _PanelFondo, so they finish initializing together.
 */
using PGNucleo;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Servicio_ProcesamientoFichajes
{
    public class FServicioProcesamientoFichajes : PGVentanaServicio
    {
        private System.ComponentModel.IContainer components = null;
        public FServicioProcesamientoFichajes()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicioProcesamientoFichajes));
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria5).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria6).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria7).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria8).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria9).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria10).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria11).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria12).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria13).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria14).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria15).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria16).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria17).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria18).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria19).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria20).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this._PanelFondo).BeginInit();
            this.SuspendLayout();
            // 
            // FServicioProcesamientoFichajes
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "FServicioProcesamientoFichajes";
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria1).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria2).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria3).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria4).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria5).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria6).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria7).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria8).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria9).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria10).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria11).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria12).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria13).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria14).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria15).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria16).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria17).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria18).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria19).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.PanelCategoria20).EndInit();
            ((System.ComponentModel.ISupportInitialize)this._PanelFondo).EndInit();
            this.ResumeLayout(false);
        }
    }
}
