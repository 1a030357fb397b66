/*
 * A Windows Forms window that shows two grids: one row per Ethernet adapter with its identifier,
 * name, address, connection state and two time stamps, and an event log. Adapter rows are found by
 * the integer identifier stored in each row's Tag. Callers add or refresh a row, remove it, stamp
 * its last-message time, or report a state change, and a state change also writes a log entry.
 * Each log entry trims the oldest rows first, then appends, and the view scrolls to the new row
 * only if the last row was already on screen. A small record type for messages, with a type code
 * and date, closes the file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PGNucleo;
using PGNucleo.PGVentana;

namespace ServicioElectroNeXLib
{
    public class FormServicioElectroNeX : PGVentanaServicio
    {
        private PGNucleo.Controles.PGDataGridEnPanel _Adaptadores;
        private PGNucleo.Controles.PGDataGridEnPanel _VisorSucesos;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn Column6;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column5;
        private DataGridViewTextBoxColumn Column7;
        private DataGridViewTextBoxColumn Column4;
        /// <summary>
        /// Upper bound on log rows: trimming brings the count below this value before each append,
        /// so the log holds at most 500 rows. The trimming loop only ends if this is at least 1.
        /// </summary>
        private int _MaxNUmMensajesmotradosVisorSucesos= 500;

        public FormServicioElectroNeX( ) : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Linear scan that compares each row's Tag, unboxed as int, with the identifier and
        /// returns that row's index, or -1 if no row matches.
        /// </summary>
        private int GetIndiceAdaptador( int identificador)
        {
            int index = -1;
            foreach ( DataGridViewRow row in _Adaptadores.Rows)
            {
                if ((int)row.Tag == identificador)
                {   
                    index = row.Index;
                    break;
                }
            }
            return index;
        }

        internal void ActualizarInterfazInformacionAdaptador(AdaptadorEthernet adaptador)
        {
            int identificador = adaptador.Identificador;
            string name = adaptador.Nombre;
            string direccion= string.Format("{0} : {1}", adaptador.DireccionIP, adaptador.PuertoTCP.ToString());
            int index = GetIndiceAdaptador(identificador);
            if ( index== -1)
            {   //Añadearemos el row
               index= _Adaptadores.Rows.Add();
                _Adaptadores.Rows[index].Cells[5].Value = "????.??.?? ??:??:??.???";
                _Adaptadores.Rows[index].Cells[4].Value = "????.??.?? ??:??;??";
                _Adaptadores.Rows[index].Cells[3].Value = "????????";
            }
            // The Tag is what GetIndiceAdaptador and EliminarInterfazInformacionAdaptador match
            // on, so every row must get it here.
            _Adaptadores.Rows[index].Tag = identificador;
            _Adaptadores.Rows[index].Cells[0].Value = identificador.ToString();
            _Adaptadores.Rows[index].Cells[1].Value = name;
            _Adaptadores.Rows[index].Cells[2].Value = direccion;
        }

        /// <summary>
        /// Same Tag match as GetIndiceAdaptador, but keeps the row object so it can be removed
        /// directly; an unknown identifier does nothing.
        /// </summary>
        internal void EliminarInterfazInformacionAdaptador(int identificador)
        {
            DataGridViewRow row = null;
            foreach ( DataGridViewRow item in _Adaptadores.Rows )
            {
                if ((int)item.Tag == identificador)
                {
                    row = item;
                    break;
                }
            }
            if (row != null)
                _Adaptadores.Rows.Remove(row);
        }

        /// <summary>
        /// Writes the current local time, to the millisecond, into column 5; adapters without a row
        /// are ignored.
        /// </summary>
        internal void ActualizarInterfazInformacionAdaptadorConFechaUltimoMensaje(AdaptadorEthernet adaptador)
        {
            int index = GetIndiceAdaptador(adaptador.Identificador);
            if (index == -1)
                return;
            _Adaptadores.Rows[index].Cells[5].Value = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff");
        }

       

        /// <summary>
        /// Returns early when the state has not changed, so repeated reports neither touch the grid
        /// nor add log entries. When the state changes, the log entry is written even if the
        /// adapter has no row.
        /// </summary>
        internal void ActualizarInterfazEstadoConexionAdaptador(AdaptadorEthernet adaptador, AdaptadorEthernet.TipoEstadoConexion oldEstado)
        {
            if (adaptador.EstadoConexion == oldEstado)
                return;
            int index = GetIndiceAdaptador(adaptador.Identificador);
            if (index>= 0)
            {
                // Selection colors match the normal ones, so the state color still shows when the
                // row is selected.
                _Adaptadores.Rows[index].Cells[3].Style.BackColor = GetColorFondoEstadoConexion(adaptador.EstadoConexion);
                _Adaptadores.Rows[index].Cells[3].Style.ForeColor = GetColorTextoEstadoConexion(adaptador.EstadoConexion);
                _Adaptadores.Rows[index].Cells[3].Style.SelectionBackColor = GetColorFondoEstadoConexion(adaptador.EstadoConexion);
                _Adaptadores.Rows[index].Cells[3].Style.SelectionForeColor = GetColorTextoEstadoConexion(adaptador.EstadoConexion);
                _Adaptadores.Rows[index].Cells[3].Value = AdaptadorEthernet.TipoEstadoConexionToString(adaptador.EstadoConexion);
                _Adaptadores.Rows[index].Cells[4].Value = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
            }
            string mensaje = string.Format("{0} pasa de {1} a {2}",adaptador.Nombre, AdaptadorEthernet.TipoEstadoConexionToString( oldEstado),AdaptadorEthernet.TipoEstadoConexionToString( adaptador.EstadoConexion));
            // Because equal states returned earlier, this is true exactly when the old state was
            // Conectado. Leaving Conectado gives a red entry; entering it from any other state
            // gives a plain one.
            bool error = adaptador.EstadoConexion != oldEstado && oldEstado== AdaptadorEthernet.TipoEstadoConexion.Conectado;
            IncluirEntradaVisorSucesosAsociadaAdaptador(adaptador, mensaje, error);
        }

        /// <summary>
        /// Conectado gets white background and black text; every other state gets red background
        /// and white text.
        /// </summary>
        private Color GetColorFondoEstadoConexion(AdaptadorEthernet.TipoEstadoConexion tipoEstado)
        {
            return tipoEstado == AdaptadorEthernet.TipoEstadoConexion.Conectado ? Color.White : Color.Red;
        }

        private Color GetColorTextoEstadoConexion(AdaptadorEthernet.TipoEstadoConexion tipoEstado)
        {
            return tipoEstado == AdaptadorEthernet.TipoEstadoConexion.Conectado ? Color.Black : Color.White;
        }
        /// <summary>
        /// Same color pair as the connection state: red with white text for errors, white with
        /// black text otherwise.
        /// </summary>
        private Color GetColorFondoError(bool error)
        {
            return !error ? Color.White : Color.Red;
        }

        private Color GetColorTextoError(bool error)
        {
            return !error ? Color.Black : Color.White;
        }

        /// <summary>
        /// Rows are always appended at the end, so index 0 is the oldest. For example, with 500
        /// rows one is removed, leaving 499, and the following append brings it back to 500.
        /// </summary>
        private void MantenerMaximoNumeroMensajesEnVisorSucesos()
        {
            while ( !(_MaxNUmMensajesmotradosVisorSucesos >_VisorSucesos.Rows.Count))
            {
                _VisorSucesos.Rows.RemoveAt(0); //Eliminamos el primero de los mensajes
            }
        }

        internal void IncluirEntradaVisorSucesosAsociadaAdaptador(AdaptadorEthernet adaptador, string mensaje,bool error)
        {
           
            MantenerMaximoNumeroMensajesEnVisorSucesos();
            // Scroll state is read after trimming and before the append. last is the index of the
            // last row on screen and max is the index of the current last row. If they are equal,
            // the user is at the bottom. Example: dist 480, vis 20, so last 499 = max 499, and the
            // view moves to 481 to show the new row. Otherwise the view stays where the user left
            // it.
            int dist = _VisorSucesos.FirstDisplayedScrollingRowIndex;
            int vis = _VisorSucesos.DisplayedRowCount(true);
            int max = _VisorSucesos.RowCount - 1;
            int last = dist + vis - 1;
           
            int index = _VisorSucesos.Rows.Add();
            _VisorSucesos.Rows[index].Cells[0].Value = adaptador.Identificador.ToString();
            // Device cell reads "Nombre/IP:port".
            _VisorSucesos.Rows[index].Cells[1].Value = adaptador.Nombre +"/"+ adaptador.DireccionIP +":"+ adaptador.PuertoTCP.ToString() ;
            _VisorSucesos.Rows[index].Cells[2].Value = DateTime.Now.ToString("yyyy.MM.dd HH.mm.ss.fff");
            _VisorSucesos.Rows[index].Cells[3].Value = mensaje;
            _VisorSucesos.Rows[index].Cells[3].Style.BackColor= GetColorFondoError(error);
            _VisorSucesos.Rows[index].Cells[3].Style.ForeColor = GetColorTextoError(error);
            _VisorSucesos.Rows[index].Cells[3].Style.SelectionBackColor = GetColorFondoError(error);
            _VisorSucesos.Rows[index].Cells[3].Style.SelectionForeColor = GetColorTextoError(error);
            if (last==max)
            {
                _VisorSucesos.FirstDisplayedScrollingRowIndex = dist + 1;
            }
        }

        /// <summary>
        /// Same trimming and scroll rule as the adapter entry, but the identifier and device cells
        /// are empty and no colors are set, so the row keeps the grid's default style.
        /// </summary>
        internal void IncluirEntradaVisorSucesos(string mensaje, bool error)
        {

            MantenerMaximoNumeroMensajesEnVisorSucesos();
            int dist = _VisorSucesos.FirstDisplayedScrollingRowIndex;
            int vis = _VisorSucesos.DisplayedRowCount(true);
            int max = _VisorSucesos.RowCount - 1;
            int last = dist + vis - 1;

            int index = _VisorSucesos.Rows.Add();
            _VisorSucesos.Rows[index].Cells[0].Value = "";
            _VisorSucesos.Rows[index].Cells[1].Value = "";
            _VisorSucesos.Rows[index].Cells[2].Value = DateTime.Now.ToString("yyyy.MM.dd HH.mm.ss.fff");
            _VisorSucesos.Rows[index].Cells[3].Value = mensaje;
            if (last == max)
            {
                _VisorSucesos.FirstDisplayedScrollingRowIndex = dist + 1;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing)
        {
            // Disposes the designer's component container only on explicit disposal, then lets the
            // base window release the rest.
            if ( disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose( disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            PGNucleo.PGVentana.PGCategoriaVentana pGCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pGCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormServicioElectroNeX));
            this._Adaptadores = new PGNucleo.Controles.PGDataGridEnPanel();
            this._VisorSucesos = new PGNucleo.Controles.PGDataGridEnPanel();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column7 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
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
            ((System.ComponentModel.ISupportInitialize)(this._Adaptadores)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._VisorSucesos)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._Adaptadores);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._VisorSucesos);
            // 
            // _Adaptadores
            // 
            this._Adaptadores.AllowUserToAddRows = false;
            this._Adaptadores.AllowUserToDeleteRows = false;
            this._Adaptadores.AllowUserToResizeRows = false;
            this._Adaptadores.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._Adaptadores.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3,
            this.Column5,
            this.Column7,
            this.Column4});
            this._Adaptadores.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Adaptadores.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._Adaptadores.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundCustom1;
            this._Adaptadores.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._Adaptadores.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._Adaptadores.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._Adaptadores.Location = new System.Drawing.Point(0, 0);
            this._Adaptadores.MultiSelect = false;
            this._Adaptadores.Name = "_Adaptadores";
            this._Adaptadores.ReadOnly = true;
            this._Adaptadores.RowHeadersVisible = false;
            this._Adaptadores.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._Adaptadores.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._Adaptadores.Size = new System.Drawing.Size(816, 620);
            this._Adaptadores.SuspenderRepintado = false;
            this._Adaptadores.TabIndex = 0;
            // 
            // _VisorSucesos
            // 
            this._VisorSucesos.AllowUserToAddRows = false;
            this._VisorSucesos.AllowUserToDeleteRows = false;
            this._VisorSucesos.AllowUserToResizeRows = false;
            this._VisorSucesos.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._VisorSucesos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn5,
            this.Column6});
            this._VisorSucesos.Dock = System.Windows.Forms.DockStyle.Fill;
            this._VisorSucesos.GridStyles.Style = ComponentFactory.Krypton.Toolkit.DataGridViewStyle.Custom1;
            this._VisorSucesos.GridStyles.StyleBackground = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.GridBackgroundCustom1;
            this._VisorSucesos.GridStyles.StyleColumn = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._VisorSucesos.GridStyles.StyleDataCells = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._VisorSucesos.GridStyles.StyleRow = ComponentFactory.Krypton.Toolkit.GridStyle.Custom1;
            this._VisorSucesos.Location = new System.Drawing.Point(0, 0);
            this._VisorSucesos.MultiSelect = false;
            this._VisorSucesos.Name = "_VisorSucesos";
            this._VisorSucesos.ReadOnly = true;
            this._VisorSucesos.RowHeadersVisible = false;
            this._VisorSucesos.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this._VisorSucesos.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._VisorSucesos.Size = new System.Drawing.Size(816, 620);
            this._VisorSucesos.SuspenderRepintado = false;
            this._VisorSucesos.TabIndex = 1;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Identificador";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 80;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Dispositivo";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 250;
            // 
            // dataGridViewTextBoxColumn5
            // 
            this.dataGridViewTextBoxColumn5.HeaderText = "Fecha";
            this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
            this.dataGridViewTextBoxColumn5.ReadOnly = true;
            this.dataGridViewTextBoxColumn5.Width = 150;
            // 
            // Column6
            // 
            this.Column6.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column6.HeaderText = "Mensaje";
            this.Column6.Name = "Column6";
            this.Column6.ReadOnly = true;
            // 
            // Column1
            // 
            this.Column1.HeaderText = "Identificador";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            this.Column1.Width = 80;
            // 
            // Column2
            // 
            this.Column2.HeaderText = "Dispositivo";
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.Width = 300;
            // 
            // Column3
            // 
            this.Column3.HeaderText = "Direccion IP";
            this.Column3.Name = "Column3";
            this.Column3.ReadOnly = true;
            this.Column3.Width = 125;
            // 
            // Column5
            // 
            this.Column5.HeaderText = "Estado conexion";
            this.Column5.Name = "Column5";
            this.Column5.ReadOnly = true;
            // 
            // Column7
            // 
            this.Column7.HeaderText = "Fecha de estado";
            this.Column7.Name = "Column7";
            this.Column7.ReadOnly = true;
            this.Column7.Width = 125;
            // 
            // Column4
            // 
            this.Column4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column4.HeaderText = "Fecha ultimo mensaje";
            this.Column4.Name = "Column4";
            this.Column4.ReadOnly = true;
            // 
            // FormServicioElectroNeX
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            pGCategoriaVentana1.Descripcion = "Listado de dispositivos que proporcionan conexión Ethernet a los NX8470";
            pGCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pGCategoriaVentana1.NumPanel = 0;
            pGCategoriaVentana1.Panel = this.PanelCategoria1;
            pGCategoriaVentana1.SoloLectura = false;
            pGCategoriaVentana1.Titulo = "Adaptadores NX8751";
            pGCategoriaVentana2.Descripcion = null;
            pGCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pGCategoriaVentana2.NumPanel = 1;
            pGCategoriaVentana2.Panel = this.PanelCategoria2;
            pGCategoriaVentana2.SoloLectura = false;
            pGCategoriaVentana2.Titulo = "Visor de sucesos";
            this.Categorias.Add(pGCategoriaVentana1);
            this.Categorias.Add(pGCategoriaVentana2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormServicioElectroNeX";
            this.Text = "FormServicioElectroNeX";
            this.Titulo = "FormServicioElectroNeX";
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
            ((System.ComponentModel.ISupportInitialize)(this._Adaptadores)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._VisorSucesos)).EndInit();
            this.ResumeLayout(false);

        }

       

        #endregion

        /// <summary>
        /// Designer container; stays null unless components are added to it, which Dispose checks
        /// for.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }

    /// <summary>
    /// Plain data holder for a message: its code, its type and its date, with public fields and no
    /// logic.
    /// </summary>
    internal class MensajeElectroNeX
    {       public enum TipoMensaje
        {
            /// <summary>
            /// As value 0, Desconocido is what Tipo holds when it is never assigned.
            /// </summary>
            Desconocido =0,
            Alarma = 1,
            Cancelar = 2,
            BajaBateria = 3
        }
        public string Codigo;
        public TipoMensaje Tipo;
        public DateTime Fecha;
    }
}
