using ComponentFactory.Krypton.Toolkit;
using PGNucleo;
using PGNucleo.Controles;
using PGNucleo.Properties;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.View.Enum;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Servicio_IntegracionNX1071.View
{
    public class FServicioIntegracion_NX1071 : PGVentanaServicio
    {
        /// <summary>
        /// Número máximo de mensajes que se pueden mostrar en la lista sin que se eliminen los más antiguos
        /// </summary>
        private const int _NumMaximoSucesos = 200;
        private PGDataGridEnPanel _DGVConsolas;
        private PGDataGridEnPanel _DGVEventos;
        private KryptonContextMenu _Menu;
        private DataGridViewTextBoxColumn _CConsolaNombre;
        private DataGridViewTextBoxColumn _CConsolaTipo;
        private DataGridViewTextBoxColumn _CConsolaIP;
        private DataGridViewTextBoxColumn _CConsolaMAC;
        private DataGridViewTextBoxColumn _CConsolaZona;
        private DataGridViewTextBoxColumn _CConsolaEstado;
        private DataGridViewTextBoxColumn _CConsolaLogin;
        private DataGridViewTextBoxColumn _CEventoFecha;
        private DataGridViewTextBoxColumn _CEventoIP;
        private DataGridViewTextBoxColumn _CEVentoMAC;
        private DataGridViewTextBoxColumn _CEventoCodigo;
        private DataGridViewTextBoxColumn _CEVentoMensaje;
        private bool _MostrarMensajesDebug = false;
        private IContainer components = null;

        /// <summary>
        /// Inicializa la ventana
        /// </summary>
        public FServicioIntegracion_NX1071()
        {
            InitializeComponent();
        }

        #region || Métodos públicos ||

        /// <summary>
        /// Se ha añadido una nueva consola al servicio
        /// </summary>
        public void NuevaConsola(Consola consola)
        {
            // Searching first keeps one row per IDRecurso, even if a console is announced more
            // than once.
            int? fila = BuscarFilaConsolaPorID(consola.IDRecurso);
            if (!fila.HasValue)
            {
                // Adds a single empty row and returns its index. The cells and the Tag are filled
                // in afterwards.
                fila = _DGVConsolas.Rows.Add(1);
            }          
            ActualizarInfoConsola(fila.Value, consola);
        }

        /// <summary>
        /// Se ha eliminado una consola del servicio
        /// </summary>
        public void EliminarConsola(int idConsola)
        {
            int? fila = BuscarFilaConsolaPorID(idConsola);
            // Removing a row shifts the indexes of all rows after it. That is why rows are always
            // looked up by Tag and never by a stored index.
            if (fila.HasValue) _DGVConsolas.Rows.RemoveAt(fila.Value);
        }

        /// <summary>
        /// Actualiza la información de una consola si es que existe. Si no llama al método "NuevaConsola" 
        /// 
        /// Ojo! La actualización del estado suele ser la única que es frecuente. Actualizare el estado con el método pertinente
        /// no actualizando la fila entera por completo
        /// </summary>
        public void ActualizarInfoConsola(Consola consola)
        {
            int? fila = BuscarFilaConsolaPorID(consola.IDRecurso);
            // Delegates to NuevaConsola when there is no row, which searches again and then
            // creates the row.
            if (!fila.HasValue) NuevaConsola(consola);
            else ActualizarInfoConsola(fila.Value, consola);
        }

        /// <summary>
        /// Actualiza el estado de la consola con el ID indicado
        /// </summary>
        public void ActualizarEstadoConsola(int idConsola, string estado)
        {
            int? fila = BuscarFilaConsolaPorID(idConsola);
            // Touches only the state cell. Unknown IDs are ignored.
            if (fila.HasValue) _DGVConsolas.Rows[fila.Value].Cells[_CConsolaEstado.Name].Value = estado;
        }

        /// <summary>
        /// Actualiza la info de qué usuario se ha  logado en esa consola (o ninguno si se ha desconectado)
        /// </summary>
        public void ActualizarTrabajadorLogado(int idConsola, string nombre)
        {
            int? fila = BuscarFilaConsolaPorID(idConsola);
            if (fila.HasValue) _DGVConsolas.Rows[fila.Value].Cells[_CConsolaLogin.Name].Value = nombre;
        }

        /// <summary>
        /// Actualiza cuál es el tipo de equipo que se ha detectado para esa consola.
        /// </summary>
        public void ActualizarTipoEquipo(int idConsola, string nombre)
        {
            int? fila = BuscarFilaConsolaPorID(idConsola);
            if (fila.HasValue) _DGVConsolas.Rows[fila.Value].Cells[_CConsolaTipo.Name].Value = nombre;
        }

        /// <summary>
        /// Limpia todas las filas de consolas gestionadas por el servicio (se utiliza al reiniciar el servicio)
        /// </summary>
        public void LimpiarListaConsolas()
        {
            // This also removes the Tags, so any later status update for an old ID is ignored
            // until NuevaConsola is called again.
            _DGVConsolas.Rows.Clear();
        }

        /// <summary>
        /// Indica si han de mostrarse los mensajes de debug o no. Si se oculta no se añaden los mensajes de debug al log
        /// de la aplicación
        /// </summary>
        public void SetMostrarMensajeDebug(bool mostrar)
        {
            // Sets the flag and always leaves an ATENCION message in the log, even if the value
            // does not change.
            MostrarMensajesDebug(mostrar);
        }

        /// <summary>
        /// Añade un nuevo mensaje a la lista de mensajes de log.
        /// 
        /// Se puede llamar desde cualquier hilo ya que se comprueba si se tiene que invocar o no (en función de si desde 
        /// el hilo desde donde se le llama puede modificar la interfaz o no)
        /// 
        /// Se han de tener en cuenta el número máx. de entradas en la lista ya que cuando se supera, para que el rendimiento de la 
        /// aplicación no se degrade, se eliminan los eventos más antiguos
        /// </summary>
        public void NuevoMensajeLog(string ip, string mac, string mensaje, string codigoMensaje, TipoEventoLog tipo)
        {
            // Si no se han de mostrar los mensajes de debug salimos
            if (!_MostrarMensajesDebug && tipo == TipoEventoLog.DEBUG) return;

            // Comprobamos si tenemos que invocar o no
            if (InvokeRequired)
            {
                // Invoke is synchronous, so the calling thread waits until the message has been
                // added on the UI thread. The DEBUG filter has already been applied on the
                // caller's thread.
                Invoke(new Action<string, string, string, string, TipoEventoLog>(NuevoMensajeLog), ip, mac, mensaje, codigoMensaje, tipo);
            }
            else
            {
                // The UI thread is the only one that reaches this block, because Invoke redirects
                // other callers. Any exception while filling or scrolling the grid is swallowed,
                // so a log failure never reaches the caller.
                lock (this)
                {
                    try
                    {
                        // Vemos cuáles son los eventos que estamos visualizando actualmente
                        int primeraVisible = _DGVEventos.FirstDisplayedScrollingRowIndex;
                        int numFilas = _DGVEventos.DisplayedRowCount(true);
                        int ultimaFila = _DGVEventos.RowCount - 1;
                        // Worked example: with primeraVisible 150 and 50 rows shown, ultimaVisible
                        // is 199. With 200 rows, ultimaFila is also 199, so the log counts as
                        // scrolled to the end. These values are read before any row is added or
                        // removed.
                        int ultimaVisible = primeraVisible + numFilas - 1;

                        // Pedimos la fecha
                        DateTime date = DateTime.Now;
                        string fecha = date.ToString("dd.MM.yyyy HH:mm:ss.fff");

                        // Eliminamos en caso de que sea necesario las filas más antiguas de la DGV
                        while (_NumMaximoSucesos <= _DGVEventos.Rows.Count)
                        {
                            _DGVEventos.Rows.RemoveAt(0);
                        }

                        // Insertamos la fila
                        int fila = _DGVEventos.Rows.Add();
                        DataGridViewRow celdas = _DGVEventos.Rows[fila];
                        celdas.Cells[_CEventoFecha.Name].Value = fecha;
                        celdas.Cells[_CEventoIP.Name].Value = ip;
                        celdas.Cells[_CEVentoMAC.Name].Value = mac;
                        celdas.Cells[_CEVentoMensaje.Name].Value = mensaje;
                        celdas.Cells[_CEventoCodigo.Name].Value = codigoMensaje;

                        // Coloreamos la fila en función del tipo de alarma
                        switch (tipo)
                        {
                            case TipoEventoLog.DEBUG:
                                celdas.DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
                                celdas.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
                                break;
                            case TipoEventoLog.INFO:
                                celdas.DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
                                celdas.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
                                break;
                            case TipoEventoLog.ATENCION:
                                celdas.DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(200, 255, 200);
                                celdas.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
                                break;
                            case TipoEventoLog.ERROR:
                                celdas.DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 200, 200);
                                celdas.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
                                break;
                        }

                        // Si estábamos viéndolo todo, hacemos scroll al último evento
                        if (ultimaVisible == ultimaFila)
                        {
                            // Runs after the oldest rows may have been trimmed, so primeraVisible
                            // still holds the index from before the trim. Moving the first
                            // displayed row down by one keeps the newest row in view only when the
                            // view was already at the bottom. If the user had scrolled up, the
                            // view is left as it is.
                            _DGVEventos.FirstDisplayedScrollingRowIndex = primeraVisible + 1;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }

        #endregion


        #region || Métodos privados ||

        /// <summary>
        /// Devuelve la fila en cuestión sabiendo el ID de la consola
        /// </summary>
        private int? BuscarFilaConsolaPorID(int idConsola)
        {
            foreach(DataGridViewRow fila in _DGVConsolas.Rows)
            {
                // Every row must have its Tag set to an int ID. SetTag does this, and it runs
                // right after Rows.Add. A row whose Tag is not an int would make this cast throw.
                int id = (int)fila.Tag;
                // Returns the first match, so an ID maps to only one row. Callers rely on this by
                // searching before they add.
                if (id == idConsola) return fila.Index;
            }

            // Null means the console has no row. Callers use this to choose between adding and
            // updating, or to do nothing.
            return null;
        }

        /// <summary>
        /// Indica qué ID de consola se guarda en la fila en cuestión
        /// </summary>
        private void SetTag(int fila, Consola consola)
        {
            _DGVConsolas.Rows[fila].Tag = consola.IDRecurso;
        }

        /// <summary>
        /// Actualiza la info de la consola en las celdas de la fila indicada
        /// </summary>
        private void ActualizarInfoConsola(int fila, Consola consola)
        {
            DataGridViewRow celdas = _DGVConsolas.Rows[fila];
            celdas.Cells[_CConsolaNombre.Name].Value = consola.Nombre;
            celdas.Cells[_CConsolaZona.Name].Value = consola.Zona;
            celdas.Cells[_CConsolaIP.Name].Value = consola.DireccionIP;
            celdas.Cells[_CConsolaMAC.Name].Value = consola.DireccionMAC;
            // Always writes the fixed type text. It overwrites any value set earlier through
            // ActualizarTipoEquipo whenever the full row is refreshed.
            celdas.Cells[_CConsolaTipo.Name].Value = "NX1071";
            // The Tag is written last. When this is called from NuevaConsola, the row has no Tag
            // until this point.
            SetTag(fila, consola);
        }

        /// <summary>
        /// Gestiona el click del ratón en la DGV de eventos. Si es un click derecho sobre una fila se visualiza el menú
        /// contextual
        /// </summary>
        private void _DGVEventos_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Clicks on the header (RowIndex -1) do not open the menu.
                if (e.RowIndex < 0) return;

                KryptonContextMenuItems grupoItems = new KryptonContextMenuItems();

                // The menu is rebuilt on every click so the debug option shows the current state.
                _Menu.Items.Clear();
                _Menu.Items.Add(grupoItems);

                KryptonContextMenuItem item = PGUtilidades.CrearMenuItem("Limpiar ventana de Log", "Elimina todas las entradas de la ventana de log", Resources.BotonEliminar, null, ItemLimpiarLog);
                grupoItems.Items.Add(item);

                grupoItems.Items.Add(new KryptonContextMenuSeparator());

                string textoMensajeDebug = "Ignorar mensajes de Debug";
                string descMensajeDebug = "No muestra en la ventana los mensajes de debug generados por el servicio";
                // The text describes the action that will happen, which is the opposite of the
                // current state.
                if (!_MostrarMensajesDebug)
                {
                    textoMensajeDebug = "Mostrar mensajes de Debug";
                    descMensajeDebug = "Muestra en la ventana los mensajes de debug generados por el servicio";
                }
                item = PGUtilidades.CrearMenuItem(textoMensajeDebug, descMensajeDebug, Resources.Editar, null, ItemMostrarMensajeDebug);
                grupoItems.Items.Add(item);

                // Hacemos visible el menú
                _Menu.Show(this);
            }
        }


        /// <summary>
        /// El usuario desea limpiar la ventana de log del servicio
        /// </summary>
        private void ItemLimpiarLog(object sender, EventArgs e)
        {
            // Empties only the event log. The debug setting and the row limit stay as they are.
            _DGVEventos.Rows.Clear();
        }

        /// <summary>
        /// Se ha pulsado la opción de añadir o quitar los mensajes de debug
        /// </summary>
        private void ItemMostrarMensajeDebug(object sender, EventArgs e)
        {
            // Flips the current setting. MostrarMensajesDebug records the change in the log
            // itself.
            MostrarMensajesDebug(!_MostrarMensajesDebug);
        }

        /// <summary>
        /// Método que indica si ha de mostrarse o no en la ventana los mensajes de debug
        /// </summary>
        private void MostrarMensajesDebug(bool mostrar)
        {
            _MostrarMensajesDebug = mostrar;
            // The notice uses ATENCION, not DEBUG, so it is logged even when debug messages have
            // just been hidden. The flag is set before the notice is logged.
            if (_MostrarMensajesDebug) NuevoMensajeLog("", "", "A partir de este se volverán a mostrar los mensajes de debug", "0x000002", TipoEventoLog.ATENCION);
            else NuevoMensajeLog("", "", "A partir de este momento no se mostrarán los mensajes de debug ", "0x000001", TipoEventoLog.ATENCION);
        }

        #endregion


        #region || Diseño ||

        /// <summary>
        /// Libera los recursos utilizados por la ventana
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components before the base window releases its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Crea y configura los controles de la ventana
        /// </summary>
        private void InitializeComponent()
        {
            PGNucleo.PGVentana.PGCategoriaVentana categoriaConsolas = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana categoriaEventos = new PGNucleo.PGVentana.PGCategoriaVentana();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FServicioIntegracion_NX1071));
            _DGVConsolas = new PGDataGridEnPanel();
            _CConsolaNombre = new DataGridViewTextBoxColumn();
            _CConsolaTipo = new DataGridViewTextBoxColumn();
            _CConsolaIP = new DataGridViewTextBoxColumn();
            _CConsolaMAC = new DataGridViewTextBoxColumn();
            _CConsolaZona = new DataGridViewTextBoxColumn();
            _CConsolaEstado = new DataGridViewTextBoxColumn();
            _CConsolaLogin = new DataGridViewTextBoxColumn();
            _DGVEventos = new PGDataGridEnPanel();
            _Menu = new KryptonContextMenu();
            _CEventoFecha = new DataGridViewTextBoxColumn();
            _CEventoIP = new DataGridViewTextBoxColumn();
            _CEVentoMAC = new DataGridViewTextBoxColumn();
            _CEventoCodigo = new DataGridViewTextBoxColumn();
            _CEVentoMensaje = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)PanelCategoria1).BeginInit();
            PanelCategoria1.SuspendLayout();
            ((ISupportInitialize)PanelCategoria2).BeginInit();
            PanelCategoria2.SuspendLayout();
            ((ISupportInitialize)PanelCategoria3).BeginInit();
            ((ISupportInitialize)PanelCategoria4).BeginInit();
            ((ISupportInitialize)PanelCategoria5).BeginInit();
            ((ISupportInitialize)PanelCategoria6).BeginInit();
            ((ISupportInitialize)PanelCategoria7).BeginInit();
            ((ISupportInitialize)PanelCategoria8).BeginInit();
            ((ISupportInitialize)PanelCategoria9).BeginInit();
            ((ISupportInitialize)PanelCategoria10).BeginInit();
            ((ISupportInitialize)PanelCategoria11).BeginInit();
            ((ISupportInitialize)PanelCategoria12).BeginInit();
            ((ISupportInitialize)PanelCategoria13).BeginInit();
            ((ISupportInitialize)PanelCategoria14).BeginInit();
            ((ISupportInitialize)PanelCategoria15).BeginInit();
            ((ISupportInitialize)PanelCategoria16).BeginInit();
            ((ISupportInitialize)PanelCategoria17).BeginInit();
            ((ISupportInitialize)PanelCategoria18).BeginInit();
            ((ISupportInitialize)PanelCategoria19).BeginInit();
            ((ISupportInitialize)PanelCategoria20).BeginInit();
            ((ISupportInitialize)_PanelFondo).BeginInit();
            ((ISupportInitialize)_DGVConsolas).BeginInit();
            ((ISupportInitialize)_DGVEventos).BeginInit();
            SuspendLayout();

            // PanelCategoria1
            PanelCategoria1.Controls.Add(_DGVConsolas);

            // PanelCategoria2
            PanelCategoria2.Controls.Add(_DGVEventos);

            // _DGVConsolas
            _DGVConsolas.AllowUserToAddRows = false;
            _DGVConsolas.AllowUserToDeleteRows = false;
            _DGVConsolas.AllowUserToResizeRows = false;
            _DGVConsolas.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            _DGVConsolas.Columns.AddRange(new DataGridViewColumn[] { _CConsolaNombre, _CConsolaTipo, _CConsolaIP, _CConsolaMAC, _CConsolaZona, _CConsolaEstado, _CConsolaLogin });
            _DGVConsolas.Dock = DockStyle.Fill;
            _DGVConsolas.GridStyles.Style = DataGridViewStyle.Custom1;
            _DGVConsolas.GridStyles.StyleBackground = PaletteBackStyle.ControlCustom2;
            _DGVConsolas.GridStyles.StyleColumn = GridStyle.Custom1;
            _DGVConsolas.GridStyles.StyleDataCells = GridStyle.Custom1;
            _DGVConsolas.GridStyles.StyleRow = GridStyle.Custom1;
            _DGVConsolas.Location = new System.Drawing.Point(0, 0);
            _DGVConsolas.MultiSelect = false;
            _DGVConsolas.Name = "_DGVConsolas";
            _DGVConsolas.ReadOnly = true;
            _DGVConsolas.RowHeadersVisible = false;
            _DGVConsolas.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            _DGVConsolas.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _DGVConsolas.Size = new System.Drawing.Size(886, 620);
            _DGVConsolas.StateCommon.Background.Color1 = System.Drawing.Color.Transparent;
            _DGVConsolas.StateCommon.BackStyle = PaletteBackStyle.ControlCustom2;
            _DGVConsolas.SuspenderRepintado = false;
            _DGVConsolas.TabIndex = 0;

            // _CConsolaNombre
            _CConsolaNombre.HeaderText = "Nombre";
            _CConsolaNombre.Name = "_CConsolaNombre";
            _CConsolaNombre.ReadOnly = true;
            _CConsolaNombre.Width = 150;

            // _CConsolaTipo
            _CConsolaTipo.HeaderText = "Tipo";
            _CConsolaTipo.Name = "_CConsolaTipo";
            _CConsolaTipo.ReadOnly = true;

            // _CConsolaIP
            _CConsolaIP.HeaderText = "Dirección IP";
            _CConsolaIP.Name = "_CConsolaIP";
            _CConsolaIP.ReadOnly = true;
            _CConsolaIP.Width = 150;

            // _CConsolaMAC
            _CConsolaMAC.HeaderText = "Dirección MAC";
            _CConsolaMAC.Name = "_CConsolaMAC";
            _CConsolaMAC.ReadOnly = true;
            _CConsolaMAC.Width = 150;

            // _CConsolaZona
            _CConsolaZona.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _CConsolaZona.HeaderText = "Zona";
            _CConsolaZona.Name = "_CConsolaZona";
            _CConsolaZona.ReadOnly = true;

            // _CConsolaEstado
            _CConsolaEstado.HeaderText = "Estado";
            _CConsolaEstado.Name = "_CConsolaEstado";
            _CConsolaEstado.ReadOnly = true;
            _CConsolaEstado.Width = 150;

            // _CConsolaLogin
            _CConsolaLogin.HeaderText = "Login";
            _CConsolaLogin.Name = "_CConsolaLogin";
            _CConsolaLogin.ReadOnly = true;
            _CConsolaLogin.Width = 200;

            // _DGVEventos
            _DGVEventos.AllowUserToAddRows = false;
            _DGVEventos.AllowUserToDeleteRows = false;
            _DGVEventos.AllowUserToResizeRows = false;
            _DGVEventos.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            _DGVEventos.Columns.AddRange(new DataGridViewColumn[] { _CEventoFecha, _CEventoIP, _CEVentoMAC, _CEventoCodigo, _CEVentoMensaje });
            _DGVEventos.Dock = DockStyle.Fill;
            _DGVEventos.GridStyles.Style = DataGridViewStyle.Custom1;
            _DGVEventos.GridStyles.StyleBackground = PaletteBackStyle.ControlCustom2;
            _DGVEventos.GridStyles.StyleColumn = GridStyle.Custom1;
            _DGVEventos.GridStyles.StyleDataCells = GridStyle.Custom1;
            _DGVEventos.GridStyles.StyleRow = GridStyle.Custom1;
            _DGVEventos.Location = new System.Drawing.Point(0, 0);
            _DGVEventos.MultiSelect = false;
            _DGVEventos.Name = "_DGVEventos";
            _DGVEventos.ReadOnly = true;
            _DGVEventos.RowHeadersVisible = false;
            _DGVEventos.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            _DGVEventos.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _DGVEventos.Size = new System.Drawing.Size(886, 620);
            _DGVEventos.StateCommon.Background.Color1 = System.Drawing.Color.Transparent;
            _DGVEventos.StateCommon.BackStyle = PaletteBackStyle.ControlCustom2;
            _DGVEventos.SuspenderRepintado = false;
            _DGVEventos.TabIndex = 0;
            _DGVEventos.CellMouseClick += new DataGridViewCellMouseEventHandler(_DGVEventos_CellMouseClick);

            // _CEventoFecha
            _CEventoFecha.HeaderText = "Fecha";
            _CEventoFecha.Name = "_CEventoFecha";
            _CEventoFecha.ReadOnly = true;
            _CEventoFecha.Width = 140;

            // _CEventoIP
            _CEventoIP.HeaderText = "Dirección IP";
            _CEventoIP.Name = "_CEventoIP";
            _CEventoIP.ReadOnly = true;
            _CEventoIP.Width = 120;

            // _CEVentoMAC
            _CEVentoMAC.HeaderText = "Dirección MAC";
            _CEVentoMAC.Name = "_CEVentoMAC";
            _CEVentoMAC.ReadOnly = true;
            _CEVentoMAC.Width = 120;

            // _CEventoCodigo
            _CEventoCodigo.HeaderText = "Código";
            _CEventoCodigo.Name = "_CEventoCodigo";
            _CEventoCodigo.ReadOnly = true;
            _CEventoCodigo.Width = 95;

            // _CEVentoMensaje
            _CEVentoMensaje.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _CEVentoMensaje.HeaderText = "Mensaje";
            _CEVentoMensaje.Name = "_CEVentoMensaje";
            _CEVentoMensaje.ReadOnly = true;

            // FServicioIntegracion_NX1071
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            categoriaConsolas.Descripcion = "Lista de consolas gestionadas por el servicio";
            categoriaConsolas.IncluirTituloEnDescripcion = true;
            categoriaConsolas.NumPanel = 0;
            categoriaConsolas.Panel = PanelCategoria1;
            categoriaConsolas.SoloLectura = false;
            categoriaConsolas.Titulo = "Consolas";
            categoriaConsolas.Visible = true;
            categoriaEventos.Descripcion = "Mensajes de información generados por el servicio";
            categoriaEventos.IncluirTituloEnDescripcion = true;
            categoriaEventos.NumPanel = 1;
            categoriaEventos.Panel = PanelCategoria2;
            categoriaEventos.SoloLectura = false;
            categoriaEventos.Titulo = "Eventos";
            categoriaEventos.Visible = true;
            Categorias.Add(categoriaConsolas);
            Categorias.Add(categoriaEventos);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "FServicioIntegracion_NX1071";
            Text = "FServicioIntegracion_NX1071";
            Titulo = "FServicioIntegracion_NX1071";
            ((ISupportInitialize)PanelCategoria1).EndInit();
            PanelCategoria1.ResumeLayout(false);
            ((ISupportInitialize)PanelCategoria2).EndInit();
            PanelCategoria2.ResumeLayout(false);
            ((ISupportInitialize)PanelCategoria3).EndInit();
            ((ISupportInitialize)PanelCategoria4).EndInit();
            ((ISupportInitialize)PanelCategoria5).EndInit();
            ((ISupportInitialize)PanelCategoria6).EndInit();
            ((ISupportInitialize)PanelCategoria7).EndInit();
            ((ISupportInitialize)PanelCategoria8).EndInit();
            ((ISupportInitialize)PanelCategoria9).EndInit();
            ((ISupportInitialize)PanelCategoria10).EndInit();
            ((ISupportInitialize)PanelCategoria11).EndInit();
            ((ISupportInitialize)PanelCategoria12).EndInit();
            ((ISupportInitialize)PanelCategoria13).EndInit();
            ((ISupportInitialize)PanelCategoria14).EndInit();
            ((ISupportInitialize)PanelCategoria15).EndInit();
            ((ISupportInitialize)PanelCategoria16).EndInit();
            ((ISupportInitialize)PanelCategoria17).EndInit();
            ((ISupportInitialize)PanelCategoria18).EndInit();
            ((ISupportInitialize)PanelCategoria19).EndInit();
            ((ISupportInitialize)PanelCategoria20).EndInit();
            ((ISupportInitialize)_PanelFondo).EndInit();
            ((ISupportInitialize)_DGVConsolas).EndInit();
            ((ISupportInitialize)_DGVEventos).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
