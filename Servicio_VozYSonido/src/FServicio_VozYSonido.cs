/*
 * Windows Forms panel for a voice service. It shows the available voices and the message cache
 * size, and lists prerecorded messages with whether each sound file exists and whether the message
 * carries text. It also lets the user attach a WAV file to a message or play it.
 * OnActualizarControles fills the voice and cache controls from the ServicioVoz configuration,
 * while ActualizarMensajesPregrabados fills the grid from a reply and routes UI changes through
 * Invoke. Each grid row keeps its message ID in Tag, which the status refresh, the duplicate check
 * and the click handler read back. Saving writes the chosen voice and cache size to the
 * configuration, and regenerating sends one generation event per text message, clears the grid and
 * requests the list again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using PAComun.ServicioVoz;
using PGNucleo;
using PGNucleo.PGVentana;
using static PGNucleo.PGControlProgreso;

namespace Servicio_VozYSonido
{
    /// <summary>
    /// Every handler reads the base Servicio as ServicioVoz; all data shown comes from that
    /// service's configuration, voice list and sound-file paths.
    /// </summary>
    public class FServicio_VozYSonido : PGVentanaServicio
    {
        /// <summary>
        /// The status icons are static, so all instances of the form share the same 16x16 bitmaps.
        /// OK marks an existing sound file or a message with text, and Error marks a missing file.
        /// </summary>
        private static System.Drawing.Image _ImagenOK = PGNucleo.PGUtilidades.GenerarBitmapDeImagen(PGNucleo.Properties.Resources.Aceptar, new System.Drawing.Size(16, 16));
        private static System.Drawing.Image _ImagenError = PGNucleo.PGUtilidades.GenerarBitmapDeImagen(PGNucleo.Properties.Resources.Cancelar, new System.Drawing.Size(16, 16));
        /// <summary>
        /// Shown in the text column for messages whose Texto is null, built at the same 16x16 size
        /// as the other icons.
        /// </summary>
        private static System.Drawing.Image _ImagenVacia = PGNucleo.PGUtilidades.GenerarBitmapDeImagen(null, new System.Drawing.Size(16, 16));

        /// <summary>
        /// Last list received in ActualizarMensajesPregrabados. It is null until the first reply,
        /// and the regenerate button reads it to find the messages that have text.
        /// </summary>
        private System.Collections.Generic.List<MensajePregrabado> _MensajesRecibidos;

        #region Constructores
        public FServicio_VozYSonido()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Métodos protegidos
        /// <summary>
        /// Actualizamos los datos que se muestran el pantalla
        /// </summary>
        protected override void OnActualizarControles(PGServicio servicio)
        {
            ServicioVoz servicioVoz = servicio as ServicioVoz;

            base.OnActualizarControles(servicio);

            // The combo is rebuilt on every refresh. Each item pairs the voice name shown with the
            // Voz object itself, which _BGuardar_Click reads back through ParCombo.Valor.
            this._CBVoces.Items.Clear();
            this._CBVoces.DisplayMember = "Texto";
            this._CBVoces.ValueMember = "Valor";
            foreach (PAComun.ServicioVoz.ConfiguracionServicioVoz.Voz voz in servicioVoz.Voces)
            {
                this._CBVoces.Items.Add(new PGNucleo.ParCombo(voz.Nombre, voz));
            }
            // The active voice is matched on both ID and TipoSapi, the two fields saving copies
            // into VozActiva. If no voice matches, vozSel is null and that null is what
            // BuscarPorValor receives.
            PAComun.ServicioVoz.ConfiguracionServicioVoz.Voz vozSel = servicioVoz.Voces.FirstOrDefault(x => x.ID == servicioVoz.MiConfiguracion.VozActiva.ID && x.TipoSapi == servicioVoz.MiConfiguracion.VozActiva.TipoSapi);
            this._CBVoces.SelectedItem = PGNucleo.ParCombo.BuscarPorValor(this._CBVoces, vozSel);

            this._ETamCache.Text = servicioVoz.MiConfiguracion.NumMensajesEnCache.ToString();

            // Re-checks the sound file of every row already in the grid; rows are not added or
            // rebuilt here.
            this.ActualizarEstadoArchivos();
        }
        #endregion

        #region Métodos privados
        /// <summary>
        /// Evento de carga del formulario
        /// </summary>
        private void FServicio_VozYSonido_Load(object sender, EventArgs e)
        {
            PGServicio servicio = this.Servicio;
        }

        /// <summary>
        /// Actualiza la lista de estado de la cache
        /// </summary>
        private void ActualizarEstadoArchivos()
        {
            // Only the existence column is touched. Cells[2] relies on the column order set in
            // InitializeComponent and the cell order in ActualizarMensajesPregrabados.
            // DarFicheroSonido is called with true, the same argument used when a selected file is
            // saved.
            foreach (System.Windows.Forms.DataGridViewRow fila in this._DGListaMensajes.Rows)
            {
                int idMensaje = (int)fila.Tag;
                if (File.Exists((this.Servicio as ServicioVoz).DarFicheroSonido(idMensaje, true)))
                {
                    fila.Cells[2].Value = FServicio_VozYSonido._ImagenOK;
                }
                else
                {
                    fila.Cells[2].Value = FServicio_VozYSonido._ImagenError;
                }
            }
        }

        /// <summary>
        /// Informa si ya existe un mensaje con ese identificador en la lista
        /// </summary>
        private bool YaExisteIDMensaje(int idMensaje)
        {
            // Linear scan comparing each row's Tag with the ID. This check keeps a repeated reply
            // from adding the same message twice.
            foreach (object objeto in this._DGListaMensajes.Rows)
            {
                System.Windows.Forms.DataGridViewRow fila = objeto as System.Windows.Forms.DataGridViewRow;

                if ((int)fila.Tag == idMensaje)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Acutalizamos los mensajes pregrabados que hay
        /// </summary>
        internal void ActualizarMensajesPregrabados(SVRespuestaMensajesPregrabados mensajes)
        {
            // Hides the progress label and bar shown by _BAutoGenerar_Click and returns the bar to
            // fixed mode; Invoke runs this on the UI thread.
            this.Invoke((System.Action)(() =>
            {
                this._LGenerando.Visible = false;
                this._PBGenerando.Visible = false;
                this._PBGenerando.Modo = PGControlProgreso.ModoProgreso.fijo;
            }));

            // Stored before the loop, so regeneration works from the newest list even when no new
            // rows are added.
            this._MensajesRecibidos = mensajes.Mensajes;
            // Only IDs not yet in the grid get a row, and existing rows stay as they are. Example:
            // the grid holds 1 and 3 and the reply has 3, 2 and 5. Sorting gives 2, 3, 5, and 3 is
            // skipped, so rows 2 and 5 are appended, giving 1, 3, 2, 5.
            foreach (MensajePregrabado mens in mensajes.Mensajes.OrderBy(x => x.IDMensaje))
            {
                if (!this.YaExisteIDMensaje(mens.IDMensaje))
                {
                    // Cells are added in column order: code, description, file exists, has text,
                    // select button, play button. The indices used elsewhere depend on this order.
                    System.Windows.Forms.DataGridViewRow fila = new System.Windows.Forms.DataGridViewRow();

                    // Tag holds the ID as an int, which every handler reads back with a cast.
                    fila.Tag = mens.IDMensaje;
                    System.Windows.Forms.DataGridViewTextBoxCell celTxt = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxCell();
                    celTxt.Value = mens.IDMensaje.ToString();
                    fila.Cells.Add(celTxt);
                    System.Windows.Forms.DataGridViewTextBoxCell celNom = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxCell();
                    celNom.Value = mens.Descripcion;
                    fila.Cells.Add(celNom);
                    System.Windows.Forms.DataGridViewImageCell celExi = new System.Windows.Forms.DataGridViewImageCell();
                    if (File.Exists((this.Servicio as ServicioVoz).DarFicheroSonido(mens.IDMensaje, true)))
                    {
                        celExi.Value = FServicio_VozYSonido._ImagenOK;
                    }
                    else
                    {
                        celExi.Value = FServicio_VozYSonido._ImagenError;
                    }
                    fila.Cells.Add(celExi);
                    System.Windows.Forms.DataGridViewImageCell celEsVoz = new System.Windows.Forms.DataGridViewImageCell();
                    // Only messages with text are marked here, and only those are sent for
                    // regeneration by _BAutoGenerar_Click.
                    if (mens.Texto != null)
                    {
                        celEsVoz.Value = FServicio_VozYSonido._ImagenOK;
                    }
                    else
                    {
                        celEsVoz.Value = FServicio_VozYSonido._ImagenVacia;
                    }
                    fila.Cells.Add(celEsVoz);
                    System.Windows.Forms.DataGridViewButtonCell celBot = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonCell();
                    celBot.Value = Properties.Resources.FServicio_VozYSonido_Seleccionar;
                    fila.Cells.Add(celBot);
                    System.Windows.Forms.DataGridViewButtonCell celPlay = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonCell();
                    celPlay.Value = "P";
                    fila.Cells.Add(celPlay);

                    // The row is built on the calling thread, but each row is added to the grid on
                    // the UI thread, one Invoke per row.
                    this.Invoke((System.Action)(() =>
                    {
                        this._DGListaMensajes.Rows.Add(fila);
                    }));
                }
            }
        }

        /// <summary>
        /// Evento al pulsar una celda en la lista
        /// </summary>
        private void _DGListaMensajes_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 for the header row, which is excluded so a header click never reads a
            // Tag.
            if (e.ColumnIndex == this._CSelSonido.Index && e.RowIndex >= 0)
            {
                int idMensaje = (int)_DGListaMensajes.Rows[e.RowIndex].Tag;

                this._OFDArchivo.RestoreDirectory = true;
                if (this._OFDArchivo.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        System.IO.FileStream fsOrigen = new System.IO.FileStream(this._OFDArchivo.FileName, System.IO.FileMode.Open);
                        MensajeAudio audio = MensajeAudio.LeerWav(fsOrigen);
                        fsOrigen.Close();
                        // If LeerWav returns null, nothing is written, but the status icons are
                        // still refreshed.
                        if (audio != null)
                        {
                            // Saved to the path from DarFicheroSonido with true, the same path
                            // ActualizarEstadoArchivos checks, so the row's icon turns to OK after
                            // a successful write.
                            audio.GrabarArchivoSonido((this.Servicio as ServicioVoz).DarFicheroSonido(idMensaje, true));
                        }
                        this.ActualizarEstadoArchivos();

                    }
                    catch (FileNotFoundException)
                    {
                        // Only FileNotFoundException is caught here; other exceptions from
                        // opening, reading or writing leave the handler.
                        PGNucleo.PGMessageBox.Error(string.Format(Properties.Resources.FServicio_VozYSonido_NoSeHaPodidoAbrirElArchivo0, this._OFDArchivo.FileName), "Error");
                    }
                }
            }
            // The two column checks are independent, but a cell lies in only one column, so at
            // most one branch runs per click.
            if (e.ColumnIndex == this._CPlay.Index && e.RowIndex >= 0)
            {
                int idMensaje = (int)_DGListaMensajes.Rows[e.RowIndex].Tag;

                // Playback reads through DarFicheroSonido with false, unlike the true used for
                // saving and for the status check.
                MensajeAudio audio = MensajeAudio.LeerArchivoSonido((this.Servicio as ServicioVoz).DarFicheroSonido(idMensaje, false));

                System.IO.MemoryStream memStream = new System.IO.MemoryStream();
                // The audio is converted to WAV in memory and the stream is rewound, so the player
                // reads the WAV from its first byte.
                audio.ConvertirAWav(memStream);
                memStream.Seek(0, System.IO.SeekOrigin.Begin);

                using (System.Media.SoundPlayer miSonido = new System.Media.SoundPlayer(memStream))
                {
                    // Mono's Play() reads the stream later on a pool thread: loaded here, before the stream is closed.
                    miSonido.Load();
                    miSonido.Play();
                }

                // The stream is closed only after Load has read it into the player.
                memStream.Close();
            }
        }

        /// <summary>
        /// Pulsado el botón de guardar
        /// </summary>
        private void _BGuardar_Click(object sender, System.EventArgs e)
        {
            ServicioVoz _Servicio = this.Servicio as ServicioVoz;

            // Without a selected voice the save is refused before any configuration field changes.
            if (this._CBVoces.SelectedIndex == -1)
            {
                PGMessageBox.Error(Properties.Resources.FServicio_VozYSonido_HayQueSeleccionarUnaVozParaElMotorDeVoz, Properties.Resources.FServicio_VozYSonido_Error);
                return;
            }

            PAComun.ServicioVoz.ConfiguracionServicioVoz.Voz vozSel = (PAComun.ServicioVoz.ConfiguracionServicioVoz.Voz)(((PGNucleo.ParCombo)this._CBVoces.SelectedItem).Valor);
            // Only ID and TipoSapi are copied into the existing VozActiva object. These are the
            // same two fields OnActualizarControles matches on.
            _Servicio.MiConfiguracion.VozActiva.ID = vozSel.ID;
            _Servicio.MiConfiguracion.VozActiva.TipoSapi = vozSel.TipoSapi;
            // The cache size is parsed with int.TryParse; empty or non-numeric text keeps the
            // current value.
            int numCache;
            if (int.TryParse(this._ETamCache.Text, out numCache))
                _Servicio.MiConfiguracion.NumMensajesEnCache = numCache;

            // SeleccionarVoz runs after the save, when the configuration already holds the new
            // voice and cache size.
            _Servicio.GrabarConfiguracion();

            _Servicio.SeleccionarVoz();
        }

        private void _BAutoGenerar_Click(object sender, System.EventArgs e)
        {
            // Nothing is changed or sent unless the user confirms.
            if (!PGMessageBox.Preguntar(Properties.Resources.FServicio_VozYSonido_SeVanAReconstruirTodosLosMensajesDeVozUsandoElMotorActualDeseaContinuar, Properties.Resources.FServicio_VozYSonido_RegenerarMensajes))
                return;

            this._LGenerando.Visible = true;
            this._PBGenerando.Visible = true;
            // Marquee mode shows activity without a count. The bar stays visible until
            // ActualizarMensajesPregrabados hides it.
            this._PBGenerando.Modo = PGControlProgreso.ModoProgreso.marquesina;
            // Uses the list from the last reply; if no reply has arrived yet the field is still
            // null and nothing is regenerated.
            foreach (MensajePregrabado mens in this._MensajesRecibidos ?? new System.Collections.Generic.List<MensajePregrabado>())
            {
                // One SVGenerarMensajeVoz event is sent per message with text; messages with no
                // text are skipped.
                if (mens.Texto != null)
                {
                    ServicioVoz.SVGenerarMensajeVoz msgVoz = new ServicioVoz.SVGenerarMensajeVoz();
                    msgVoz.Mensaje = mens;
                    base.Servicio.Servidor.EnviarEvento(base.Servicio, msgVoz);
                }
            }
            // Clearing the grid lets the next reply rebuild every row, because
            // ActualizarMensajesPregrabados skips IDs already present. The list request goes out
            // after all the generation events.
            this._DGListaMensajes.Rows.Clear();
            SVSolicitarMensajesPregrabados msg = new SVSolicitarMensajesPregrabados();
            base.Servicio.Servidor.EnviarEvento(base.Servicio, msg);
        }
        #endregion

        #region Métodos generados por el Diseñador de Windows Forms

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_VozYSonido));
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this._DGListaMensajes = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this._CCodigo = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CDescripcion = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn();
            this._CExiste = new System.Windows.Forms.DataGridViewImageColumn();
            this._CEsVoz = new System.Windows.Forms.DataGridViewImageColumn();
            this._CSelSonido = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn();
            this._CPlay = new ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn();
            this._OFDArchivo = new System.Windows.Forms.OpenFileDialog();
            this.kryptonHeaderGroup3 = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.buttonSpecHeaderGroup3 = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._PBGenerando = new PGNucleo.PGControlProgreso();
            this._LGenerando = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonHeaderGroup1 = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this.buttonSpecHeaderGroup1 = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._ETamCache = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._CBVoces = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this._BGuardar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BAutoGenerar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            ((System.ComponentModel.ISupportInitialize)(this._PanelFondo)).BeginInit();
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
            ((System.ComponentModel.ISupportInitialize)(this._DGListaMensajes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup3.Panel)).BeginInit();
            this.kryptonHeaderGroup3.Panel.SuspendLayout();
            this.kryptonHeaderGroup3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1.Panel)).BeginInit();
            this.kryptonHeaderGroup1.Panel.SuspendLayout();
            this.kryptonHeaderGroup1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._CBVoces)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._BAutoGenerar);
            this.PanelCategoria1.Controls.Add(this.kryptonHeaderGroup3);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._BGuardar);
            this.PanelCategoria2.Controls.Add(this.kryptonHeaderGroup1);
            // 
            // _DGListaMensajes
            // 
            this._DGListaMensajes.AllowUserToAddRows = false;
            this._DGListaMensajes.AllowUserToDeleteRows = false;
            this._DGListaMensajes.AllowUserToOrderColumns = true;
            resources.ApplyResources(this._DGListaMensajes, "_DGListaMensajes");
            this._DGListaMensajes.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._DGListaMensajes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._CCodigo,
            this._CDescripcion,
            this._CExiste,
            this._CEsVoz,
            this._CSelSonido,
            this._CPlay});
            this._DGListaMensajes.Name = "_DGListaMensajes";
            this._DGListaMensajes.ReadOnly = true;
            this._DGListaMensajes.RowHeadersVisible = false;
            this._DGListaMensajes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._DGListaMensajes.StateCommon.Background.Color1 = System.Drawing.Color.Transparent;
            this._DGListaMensajes.StateCommon.Background.Color2 = System.Drawing.Color.Transparent;
            this._DGListaMensajes.StateCommon.BackStyle = ComponentFactory.Krypton.Toolkit.PaletteBackStyle.PanelClient;
            this._DGListaMensajes.StateCommon.HeaderColumn.Content.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this._DGListaMensajes.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._DGListaMensajes_CellContentClick);
            // 
            // _CCodigo
            // 
            resources.ApplyResources(this._CCodigo, "_CCodigo");
            this._CCodigo.Name = "_CCodigo";
            this._CCodigo.ReadOnly = true;
            // 
            // _CDescripcion
            // 
            resources.ApplyResources(this._CDescripcion, "_CDescripcion");
            this._CDescripcion.Name = "_CDescripcion";
            this._CDescripcion.ReadOnly = true;
            // 
            // _CExiste
            // 
            this._CExiste.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this._CExiste, "_CExiste");
            this._CExiste.Name = "_CExiste";
            this._CExiste.ReadOnly = true;
            // 
            // _CEsVoz
            // 
            resources.ApplyResources(this._CEsVoz, "_CEsVoz");
            this._CEsVoz.Name = "_CEsVoz";
            this._CEsVoz.ReadOnly = true;
            // 
            // _CSelSonido
            // 
            this._CSelSonido.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this._CSelSonido, "_CSelSonido");
            this._CSelSonido.Name = "_CSelSonido";
            this._CSelSonido.ReadOnly = true;
            this._CSelSonido.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // _CPlay
            // 
            this._CPlay.HeaderText = PGNucleo.Properties.Resources.FContenedorCliente_1212;
            this._CPlay.Name = "_CPlay";
            this._CPlay.ReadOnly = true;
            resources.ApplyResources(this._CPlay, "_CPlay");
            // 
            // _OFDArchivo
            // 
            resources.ApplyResources(this._OFDArchivo, "_OFDArchivo");
            // 
            // kryptonHeaderGroup3
            // 
            resources.ApplyResources(this.kryptonHeaderGroup3, "kryptonHeaderGroup3");
            this.kryptonHeaderGroup3.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.buttonSpecHeaderGroup3});
            this.kryptonHeaderGroup3.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.HeaderPrimary;
            this.kryptonHeaderGroup3.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Dock;
            this.kryptonHeaderGroup3.HeaderVisibleSecondary = false;
            this.kryptonHeaderGroup3.MinimumSize = new System.Drawing.Size(680, 0);
            this.kryptonHeaderGroup3.Name = "kryptonHeaderGroup3";
            // 
            // kryptonHeaderGroup3.Panel
            // 
            this.kryptonHeaderGroup3.Panel.Controls.Add(this._PBGenerando);
            this.kryptonHeaderGroup3.Panel.Controls.Add(this._LGenerando);
            this.kryptonHeaderGroup3.Panel.Controls.Add(this._DGListaMensajes);
            this.kryptonHeaderGroup3.ValuesPrimary.Heading = resources.GetString("kryptonHeaderGroup3.ValuesPrimary.Heading");
            this.kryptonHeaderGroup3.ValuesPrimary.Image = null;
            // 
            // buttonSpecHeaderGroup3
            // 
            resources.ApplyResources(this.buttonSpecHeaderGroup3, "buttonSpecHeaderGroup3");
            this.buttonSpecHeaderGroup3.UniqueName = "F4557920E6324AA1F4557920E6324AA1";
            // 
            // _PBGenerando
            // 
            this._PBGenerando.AnchoBarraAnimacion = 100;
            this._PBGenerando.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this._PBGenerando, "_PBGenerando");
            this._PBGenerando.Modo = PGNucleo.PGControlProgreso.ModoProgreso.fijo;
            this._PBGenerando.Name = "_PBGenerando";
            this._PBGenerando.ValorActual = 0D;
            this._PBGenerando.ValorMaximo = 100D;
            this._PBGenerando.ValorMinimo = 0D;
            // 
            // _LGenerando
            // 
            resources.ApplyResources(this._LGenerando, "_LGenerando");
            this._LGenerando.Name = "_LGenerando";
            this._LGenerando.StateCommon.ShortText.TextH = ComponentFactory.Krypton.Toolkit.PaletteRelativeAlign.Near;
            this._LGenerando.Values.Text = resources.GetString("_LGenerando.Values.Text");
            // 
            // kryptonHeaderGroup1
            // 
            this.kryptonHeaderGroup1.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this.buttonSpecHeaderGroup1});
            this.kryptonHeaderGroup1.GroupBorderStyle = ComponentFactory.Krypton.Toolkit.PaletteBorderStyle.HeaderPrimary;
            this.kryptonHeaderGroup1.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Dock;
            this.kryptonHeaderGroup1.HeaderVisibleSecondary = false;
            resources.ApplyResources(this.kryptonHeaderGroup1, "kryptonHeaderGroup1");
            this.kryptonHeaderGroup1.MinimumSize = new System.Drawing.Size(680, 0);
            this.kryptonHeaderGroup1.Name = "kryptonHeaderGroup1";
            // 
            // kryptonHeaderGroup1.Panel
            // 
            this.kryptonHeaderGroup1.Panel.Controls.Add(this._ETamCache);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this.kryptonLabel2);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this._CBVoces);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this.kryptonLabel1);
            this.kryptonHeaderGroup1.ValuesPrimary.Heading = resources.GetString("kryptonHeaderGroup1.ValuesPrimary.Heading");
            this.kryptonHeaderGroup1.ValuesPrimary.Image = null;
            // 
            // buttonSpecHeaderGroup1
            // 
            resources.ApplyResources(this.buttonSpecHeaderGroup1, "buttonSpecHeaderGroup1");
            this.buttonSpecHeaderGroup1.UniqueName = "F4557920E6324AA1F4557920E6324AA1";
            // 
            // _ETamCache
            // 
            resources.ApplyResources(this._ETamCache, "_ETamCache");
            this._ETamCache.Name = "_ETamCache";
            // 
            // kryptonLabel2
            // 
            resources.ApplyResources(this.kryptonLabel2, "kryptonLabel2");
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Values.Text = resources.GetString("kryptonLabel2.Values.Text");
            // 
            // _CBVoces
            // 
            this._CBVoces.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._CBVoces.DropDownWidth = 237;
            resources.ApplyResources(this._CBVoces, "_CBVoces");
            this._CBVoces.Name = "_CBVoces";
            // 
            // kryptonLabel1
            // 
            resources.ApplyResources(this.kryptonLabel1, "kryptonLabel1");
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Values.Text = resources.GetString("kryptonLabel1.Values.Text");
            // 
            // _BGuardar
            // 
            resources.ApplyResources(this._BGuardar, "_BGuardar");
            this._BGuardar.Name = "_BGuardar";
            this._BGuardar.Values.Text = resources.GetString("_BGuardar.Values.Text");
            this._BGuardar.Click += new System.EventHandler(this._BGuardar_Click);
            // 
            // _BAutoGenerar
            // 
            resources.ApplyResources(this._BAutoGenerar, "_BAutoGenerar");
            this._BAutoGenerar.Name = "_BAutoGenerar";
            this._BAutoGenerar.Values.Text = resources.GetString("_BAutoGenerar.Values.Text");
            this._BAutoGenerar.Click += new System.EventHandler(this._BAutoGenerar_Click);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            resources.ApplyResources(pgCategoriaVentana1, "pgCategoriaVentana1");
            pgCategoriaVentana1.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana1.NumPanel = 0;
            pgCategoriaVentana1.Panel = this.PanelCategoria1;
            pgCategoriaVentana1.SoloLectura = false;
            resources.ApplyResources(pgCategoriaVentana2, "pgCategoriaVentana2");
            pgCategoriaVentana2.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana2.NumPanel = 1;
            pgCategoriaVentana2.Panel = this.PanelCategoria2;
            pgCategoriaVentana2.SoloLectura = false;
            this.Categorias.Add(pgCategoriaVentana1);
            this.Categorias.Add(pgCategoriaVentana2);
            this.Name = "FServicio_VozYSonido";
            this.Load += new System.EventHandler(this.FServicio_VozYSonido_Load);
            ((System.ComponentModel.ISupportInitialize)(this._PanelFondo)).EndInit();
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
            ((System.ComponentModel.ISupportInitialize)(this._DGListaMensajes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup3.Panel)).EndInit();
            this.kryptonHeaderGroup3.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup3)).EndInit();
            this.kryptonHeaderGroup3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1.Panel)).EndInit();
            this.kryptonHeaderGroup1.Panel.ResumeLayout(false);
            this.kryptonHeaderGroup1.Panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1)).EndInit();
            this.kryptonHeaderGroup1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._CBVoces)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Grid columns are, in order, _CCodigo, _CDescripcion, _CExiste, _CEsVoz, _CSelSonido and
        /// _CPlay; rows are built to match.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGListaMensajes;
        private System.Windows.Forms.OpenFileDialog _OFDArchivo;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup kryptonHeaderGroup3;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup buttonSpecHeaderGroup3;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup kryptonHeaderGroup1;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup buttonSpecHeaderGroup1;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox _CBVoces;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BGuardar;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        /// <summary>
        /// Parsed only on save, and rewritten from NumMensajesEnCache on each refresh.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox _ETamCache;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BAutoGenerar;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel _LGenerando;
        private PGNucleo.PGControlProgreso _PBGenerando;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CCodigo;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewTextBoxColumn _CDescripcion;
        private System.Windows.Forms.DataGridViewImageColumn _CExiste;
        private System.Windows.Forms.DataGridViewImageColumn _CEsVoz;
        /// <summary>
        /// _CSelSonido.Index and _CPlay.Index are compared against the clicked column in
        /// _DGListaMensajes_CellContentClick.
        /// </summary>
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn _CSelSonido;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridViewButtonColumn _CPlay;
        #endregion
    }
}
