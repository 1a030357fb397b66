/*
 * Shows connected controllers and terminals with their latest state, and keeps a rolling event
 * log. Callers write through Log and Conexion, which lock on the same form instance, so an update
 * to one grid never overlaps an update to the other. The constructor runs InitializeComponent
 * first, because both methods need the grids it creates.
 */
namespace Servicio_IntegracionNX0390
{
    /// <summary>
    /// Service window with two panels: connected controllers and terminals with their latest state,
    /// and a capped event log.
    /// </summary>
    public class F390 : PGNucleo.PGVentanaServicio
    {
        private System.ComponentModel.IContainer components;

        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _GridClientes;

        private System.Windows.Forms.DataGridViewTextBoxColumn Fecha;

        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;

        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _GridLog;

        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Fecha;

        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Consola;

        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Texto;

        private System.Windows.Forms.DataGridViewTextBoxColumn FechaEstado;

        private System.Windows.Forms.DataGridViewTextBoxColumn Tipo;

        private System.Windows.Forms.DataGridViewTextBoxColumn Col_IP;

        private System.Windows.Forms.DataGridViewTextBoxColumn Padre;

        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Estado;

        /// <summary>
        /// Log trims down to this cap. Lowering it makes the next Log call drop many rows at once:
        /// with 500 rows and a cap of 100, 401 rows are removed, then one is added, leaving 100.
        /// </summary>
        private int _NumMaximoEventos = 500;

        public F390()
        {
            InitializeComponent();
        }

        public void Log(string consola, string texto)
        {
            // Locks on the form so concurrent callers cannot interleave trimming and adding rows.
            lock (this)
            {
                // Trims the oldest rows first so the log never holds more than _NumMaximoEventos
                // entries; with 500 rows present, one is removed before the new one is added,
                // keeping 500.
                while (_NumMaximoEventos <= _GridLog.Rows.Count)
                {
                    _GridLog.Rows.RemoveAt(0);
                }
                // Cells 0 to 2 follow the AddRange order Col_Fecha, Col_Consola, Col_Texto.
                var index = _GridLog.Rows.Add();
                var dataGridViewRow = _GridLog.Rows[index];
                dataGridViewRow.Cells[0].Value = System.DateTime.Now.ToString();
                dataGridViewRow.Cells[1].Value = consola;
                dataGridViewRow.Cells[2].Value = texto;
            }
        }

        internal void Conexion(string ip, string padre, string estado)
        {
            lock (this)
            {
                // An empty or null padre marks a controller row; any other value marks a terminal
                // attached to that parent.
                string value = string.IsNullOrEmpty(padre) ? "NX0390" : "Terminal";
                var index = -1;
                // Rows are keyed by IP in column 2, so a repeated ip updates its existing row in
                // place instead of adding a duplicate.
                foreach (System.Windows.Forms.DataGridViewRow row in _GridClientes.Rows)
                {
                    // Assumes every row already has a value in column 2, which holds because each
                    // added row gets its IP set below.
                    if (row.Cells[2].Value.ToString().Equals(ip))
                    {
                        index = row.Index;
                        break;
                    }
                }
                if (index == -1)
                {
                    index = _GridClientes.Rows.Add();
                }
                // Cells 0 to 4 follow the AddRange order FechaEstado, Tipo, Col_IP, Padre,
                // Col_Estado, so reordering that call changes where each value lands.
                var dataGridViewRow = _GridClientes.Rows[index];
                // Every update rewrites the timestamp, so it shows the last state change, not when
                // the IP first appeared.
                dataGridViewRow.Cells[0].Value = System.DateTime.Now.ToString();
                dataGridViewRow.Cells[1].Value = value;
                dataGridViewRow.Cells[2].Value = ip;
                dataGridViewRow.Cells[3].Value = padre;
                dataGridViewRow.Cells[4].Value = estado;
            }
        }

        /// <summary>
        /// Designer components are released only on explicit disposal, not from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Panels and grids enter BeginInit and suspended layout before being configured and are
        /// resumed together at the end. Category one shows panel 0 with the client grid, and
        /// category two shows panel 1 with the log.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(F390));
            var pgCategoriaVentana = new PGNucleo.PGVentana.PGCategoriaVentana();
            var pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this._GridClientes = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._GridLog = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Col_Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Consola = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Texto = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FechaEstado = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Tipo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_IP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Padre = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Estado = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
            SuspendLayout();
            this.PanelCategoria1.Controls.Add(this._GridClientes);
            this.PanelCategoria2.Controls.Add(this._GridLog);
            this._GridClientes.AllowUserToAddRows = false;
            this._GridClientes.AllowUserToDeleteRows = false;
            this._GridClientes.AllowUserToResizeRows = false;
            this._GridClientes.Columns.AddRange(this.FechaEstado, this.Tipo, this.Col_IP, this.Padre, this.Col_Estado);
            resources.ApplyResources(this._GridClientes, "_GridClientes");
            this._GridClientes.Name = "_GridClientes";
            this._GridClientes.ReadOnly = true;
            this._GridClientes.RowHeadersVisible = false;
            this._GridClientes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            resources.ApplyResources(this.Fecha, "Fecha");
            this.Fecha.Name = "Fecha";
            this.Fecha.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column1, "Column1");
            this.Column1.Name = "Column1";
            this.Column1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this._GridLog.AllowUserToAddRows = false;
            this._GridLog.AllowUserToDeleteRows = false;
            this._GridLog.AllowUserToResizeRows = false;
            this._GridLog.Columns.AddRange(this.Col_Fecha, this.Col_Consola, this.Col_Texto);
            resources.ApplyResources(this._GridLog, "_GridLog");
            this._GridLog.Name = "_GridLog";
            this._GridLog.ReadOnly = true;
            this._GridLog.RowHeadersVisible = false;
            resources.ApplyResources(this.Col_Fecha, "Col_Fecha");
            this.Col_Fecha.Name = "Col_Fecha";
            this.Col_Fecha.ReadOnly = true;
            resources.ApplyResources(this.Col_Consola, "Col_Consola");
            this.Col_Consola.Name = "Col_Consola";
            this.Col_Consola.ReadOnly = true;
            this.Col_Texto.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Col_Texto, "Col_Texto");
            this.Col_Texto.Name = "Col_Texto";
            this.Col_Texto.ReadOnly = true;
            this.FechaEstado.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.FechaEstado.FillWeight = 40f;
            resources.ApplyResources(this.FechaEstado, "FechaEstado");
            this.FechaEstado.Name = "FechaEstado";
            this.FechaEstado.ReadOnly = true;
            this.Tipo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Tipo.FillWeight = 40f;
            resources.ApplyResources(this.Tipo, "Tipo");
            this.Tipo.Name = "Tipo";
            this.Tipo.ReadOnly = true;
            this.Col_IP.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Col_IP.FillWeight = 60f;
            resources.ApplyResources(this.Col_IP, "Col_IP");
            this.Col_IP.Name = "Col_IP";
            this.Col_IP.ReadOnly = true;
            this.Padre.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Padre.FillWeight = 60f;
            resources.ApplyResources(this.Padre, "Padre");
            this.Padre.Name = "Padre";
            this.Padre.ReadOnly = true;
            this.Col_Estado.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Col_Estado.FillWeight = 60f;
            resources.ApplyResources(this.Col_Estado, "Col_Estado");
            this.Col_Estado.Name = "Col_Estado";
            this.Col_Estado.ReadOnly = true;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            pgCategoriaVentana.Descripcion = null;
            pgCategoriaVentana.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana.NumPanel = 0;
            pgCategoriaVentana.Panel = this.PanelCategoria1;
            pgCategoriaVentana.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana, "pgCategoriaVentana1");
            resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
            pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana2.NumPanel = 1;
            pgCategoriaVentana2.Panel = this.PanelCategoria2;
            pgCategoriaVentana2.SoloLectura = false;
            Categorias.Add(pgCategoriaVentana);
            Categorias.Add(pgCategoriaVentana2);
            base.Name = "F390";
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
            ResumeLayout(false);
        }
    }
}
