namespace Servicio_PantallaTactil
{
	partial class FServicio_PantallaTactil
	{
		/// <summary>
		/// Variable del diseñador requerida.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
       
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _GridClientes;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel LEstado;
		private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
		private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _ListaEventos;
		private System.Windows.Forms.DataGridViewTextBoxColumn Fecha;
		private System.Windows.Forms.DataGridViewTextBoxColumn Column1;

		/// <summary>
		/// Limpiar los recursos que se estén usando.
		/// </summary>
		/// <param name="disposing">true si los recursos administrados se deben eliminar; false en caso contrario, false.</param>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_PantallaTactil));
			PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
			PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
			this._GridClientes = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
			this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this.LEstado = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
			this._ListaEventos = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
			this.Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
			((System.ComponentModel.ISupportInitialize)(this._GridClientes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._ListaEventos)).BeginInit();
			this.SuspendLayout();
			// 
			// PanelCategoria1
			// 
			this.PanelCategoria1.Controls.Add(this.LEstado);
			this.PanelCategoria1.Controls.Add(this.kryptonLabel1);
			this.PanelCategoria1.Controls.Add(this._GridClientes);
			// 
			// PanelCategoria2
			// 
			this.PanelCategoria2.Controls.Add(this._ListaEventos);

			// 
			// _GridClientes
			// 
			this._GridClientes.AllowUserToAddRows = false;
			this._GridClientes.AllowUserToDeleteRows = false;
			this._GridClientes.AllowUserToResizeRows = false;
			resources.ApplyResources(this._GridClientes, "_GridClientes");
			this._GridClientes.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this._GridClientes.Name = "_GridClientes";
			this._GridClientes.ReadOnly = true;
			this._GridClientes.RowHeadersVisible = false;
			this._GridClientes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			// 
			// kryptonLabel1
			// 
			resources.ApplyResources(this.kryptonLabel1, "kryptonLabel1");
			this.kryptonLabel1.Name = "kryptonLabel1";
			this.kryptonLabel1.Values.Text = resources.GetString("kryptonLabel1.Values.Text");
			// 
			// LEstado
			// 
			resources.ApplyResources(this.LEstado, "LEstado");
			this.LEstado.Name = "LEstado";
			this.LEstado.Values.Text = resources.GetString("LEstado.Values.Text");

			this._ListaEventos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Fecha,
            this.Column1});

			// 
			// _ListaEventos
			// 
			resources.ApplyResources(this._ListaEventos, "_ListaEventos");
			this._ListaEventos.Name = "_ListaEventos";
			this._ListaEventos.RowHeadersVisible = false;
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
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			pgCategoriaVentana1.Descripcion = null;
			pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
			pgCategoriaVentana1.NumPanel = 0;
			pgCategoriaVentana1.Panel = (ComponentFactory.Krypton.Toolkit.KryptonPanel)this.PanelCategoria1;
			pgCategoriaVentana1.SoloLectura = false;
			resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
			resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
			pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
			pgCategoriaVentana2.NumPanel = 1;
			pgCategoriaVentana2.Panel = (ComponentFactory.Krypton.Toolkit.KryptonPanel)this.PanelCategoria2;
			pgCategoriaVentana2.SoloLectura = false;
			this.Categorias.Add(pgCategoriaVentana1);
			this.Categorias.Add(pgCategoriaVentana2);
			this.Name = "FServicio_PantallaTactil";
			((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
			this.PanelCategoria1.ResumeLayout(false);
			this.PanelCategoria1.PerformLayout();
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
			((System.ComponentModel.ISupportInitialize)(this._GridClientes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._ListaEventos)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
