/*
 * Runs a service window with three tabs: a grid of live alerts, a scrolling event log, and a form
 * for composing an alert with a schedule. On Load it fills the combo fields of the alert form from
 * a BDDataContext and wires the button fields to their click handlers. The service side pushes
 * changes through SetEvento for the log and through ActualizarEstadoAvisosVivos, EliminarAvisoVivo
 * and LimpiarListaAvisos for the live grid. Each live-grid row stores its disparo id as an int in
 * Tag, and every lookup casts Tag back to int to find its row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using PGNucleo;
using BD;
using Servicio_AlarmasResidenciales.Clases;
using PAComun;
using PGNucleo.PGVentana;
using PAComun.Clases.Areas.SistemaAvisos.Clases;
using PAComun.SistemaAvisos;
using static BD.SBA_TipoAviso;
using System.Net.Http;

namespace Servicio_AlarmasResidenciales
{
    /// <summary>
    /// Window derived from PGVentanaServicio; its Categorias and PanelCategoria members come from
    /// that base and are filled in InitializeComponent.
    /// </summary>
    public class FServicio_AlarmasResidenciales : PGNucleo.PGVentanaServicio
    {
        private System.ComponentModel.IContainer components = null;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BGuardar;
        private ComponentFactory.Krypton.Toolkit.KryptonHeader _HCabeceraError;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _GridLogAlarmas;
        private ComponentFactory.Krypton.Toolkit.KryptonDataGridView _DGVAvisosVivos;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_TipoAviso;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Creacion;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Zona;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_TextoAviso;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_UltimaAccion;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Fecha;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Origen;
        private System.Windows.Forms.DataGridViewTextBoxColumn Col_Texto;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup kryptonHeaderGroup1;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup _BLanzarAviso;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup _HGProgramacion;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup _BNuevaProgramacionInmediata;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup _BNuevaProgramacionPeriodica;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup _BNuevaProgramacionFechasEspecificas;
        private PGNucleo.GestorClase _GCProgramacion;
        private ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup _HGAviso;
        private ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup _BCrearNuevo;
        private PGNucleo.GestorClase _GCAviso;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BEnviarAlarma;
        private ComponentFactory.Krypton.Toolkit.KryptonButton _BEnviar1000Avisos;

        /// <summary>
        /// Row cap for the log grid: SetEvento drops the oldest rows before each insert, so the
        /// grid never holds more than this many rows.
        /// </summary>
        private int MAX_LINEASLOG = 1000;

        /// <summary>
        /// Declaration order matters, because SetEvento compares levels with the less-than
        /// operator.
        /// </summary>
        public enum TipoNivelLog
        {
            DEBUG_0,
            DEBUG_1,
            DEBUG_2
        }

        #region CONSTRUCTORES Y EVENTOS FORM

        public FServicio_AlarmasResidenciales()
        {
            InitializeComponent();
        }

        protected override void OnActualizarControles(PGServicio servicio)
        {
        }

        private void FServicio_AlarmasTelefonia_Load(object sender, EventArgs e)
        {
            // Index 2 is the third category added in InitializeComponent, the one showing
            // PanelCategoria3 with the alert composer and send buttons.
            Categorias[2].SoloLectura = true; //La ultima pestaña de configuración
            CrearNuevoAviso();
            CrearNuevaProgramacion(new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato());

            _GCAviso.CampoNombre("Cantidad").Valor = 1;

            // Fields are found by the Nombre given to them in InitializeComponent, so a renamed
            // field there breaks these casts and lookups.
            PGNucleo.GestorClase.CampoBoton _campoDestinos = (PGNucleo.GestorClase.CampoBoton)this._GCAviso.CampoNombre("Destinos");
            _campoDestinos.Click += new PGNucleo.GestorClase.CampoBoton.BotonPulsado_Delegate(cDestinos_Click);
            _campoDestinos.TextoBoton = "(" +Properties.Resources.GeneradorAvisos_NadaSeleccionado + ")";

            PGNucleo.GestorClase.CampoBoton _campoOrigen = (PGNucleo.GestorClase.CampoBoton)this._GCAviso.CampoNombre("Origen");
            _campoOrigen.Click += new PGNucleo.GestorClase.CampoBoton.BotonPulsado_Delegate(cOrigen_Click);
            _campoOrigen.TextoBoton = "(" + Properties.Resources.GeneradorAvisos_NadaSeleccionado + ")";

            PGNucleo.GestorClase.CampoBoton _campoReferencia = (PGNucleo.GestorClase.CampoBoton)this._GCAviso.CampoNombre("Referencia");
            _campoReferencia.Click += new PGNucleo.GestorClase.CampoBoton.BotonPulsado_Delegate(cOrigen_Click);
            _campoReferencia.TextoBoton = "(" + Properties.Resources.GeneradorAvisos_NadaSeleccionado + ")";

            PGNucleo.GestorClase.CampoBoton _campoZona = (PGNucleo.GestorClase.CampoBoton)this._GCAviso.CampoNombre("IDZona");
            _campoZona.Click += new PGNucleo.GestorClase.CampoBoton.BotonPulsado_Delegate(cZona_Click);
            _campoZona.TextoBoton = "(Nada Seleccionado)";

            // A single context serves all three combos, and each query is materialised with ToList
            // before the context is disposed.
            using (BDDataContext dc = new BDDataContext())
            {
                // The IDTipoAviso combo shows Nombre and stores ID, so the initial value 3 selects
                // the row whose ID is 3.
                PGNucleo.GestorClase.CampoCombo c = (PGNucleo.GestorClase.CampoCombo)this._GCAviso.CampoNombre("IDTipoAviso");
                c.DataSource = dc.SBA_TipoAvisos.ToList();
                c.DisplayMember = "Nombre";
                c.ValueMember = "ID";
                ((PGNucleo.GestorClase.Campo)c).Valor = 3;

                // Overrides the EnOrigenDatos value of true set for this field in
                // InitializeComponent.
                c = (PGNucleo.GestorClase.CampoCombo)this._GCAviso.CampoNombre("TipoAsignacion");
                ((PGNucleo.GestorClase.Campo)c).EnOrigenDatos = false;
                c.DataSource = dc.SBA_TipoAsignacions.ToList();
                c.DisplayMember = "Nombre";
                c.ValueMember = "ID";
                ((PGNucleo.GestorClase.Campo)c).Valor = 1;

                c = (PGNucleo.GestorClase.CampoCombo)this._GCAviso.CampoNombre("TipoAlarma");
                ((PGNucleo.GestorClase.Campo)c).EnOrigenDatos = false;
                // Each alarm type becomes a ParCombo of name and Prioridad, so the combo's value
                // is a priority rather than an ID, and the initial 1 selects the entry with
                // priority 1.
                c.DataSource = dc.SBA_TipoAlarmas.Select(x => new ParCombo(
                                                                        x.Nombre,
                                                                        x.Prioridad
                                                                        ))
                                                        .ToList();
                c.DisplayMember = "Texto";
                c.ValueMember = "Valor";
                ((PGNucleo.GestorClase.Campo)c).Valor = 1;
            }
        }
        #endregion


        #region RECIBIR EVENTOS LOG Y SERVICIOS
        private void _BGuardar_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Appends one timestamped row with the origin and text to the log grid.
        /// </summary>
        internal void SetEvento(TipoNivelLog nivelLog, string origen, string texto)
        {
            // Only DEBUG_2 passes this check; DEBUG_0 and DEBUG_1 return without touching the
            // grid.
            if (nivelLog < TipoNivelLog.DEBUG_2)
                return;

            lock (this)
            {
                // Trims from the top until there is room; with 1000 rows, one removal leaves 999,
                // then the add below brings the count back to 1000.
                while (MAX_LINEASLOG <= this._GridLogAlarmas.Rows.Count)
                {
                    this._GridLogAlarmas.Rows.RemoveAt(0);
                }
                int i = this._GridLogAlarmas.Rows.Add();
                DataGridViewRow row = this._GridLogAlarmas.Rows[i];
                row.Cells[0].Value = DateTime.Now.ToString();
                row.Cells[1].Value = origen;
                row.Cells[2].Value = texto;
            }
            // Scrolls to the newest row; Count is at least 1 here because a row was just added.
            _GridLogAlarmas.FirstDisplayedScrollingRowIndex = this._GridLogAlarmas.Rows.Count - 1;
        }

        /// <summary>
        /// Searches the live grid for a row tagged with idDisparoAviso; on a match it refreshes
        /// only the last-action cell, otherwise it builds a new row through NuevoAvisoVivo.
        /// </summary>
        internal void ActualizarEstadoAvisosVivos(AvisoVivo aviso, int idDisparoAviso)
        {
            foreach (DataGridViewRow row in _DGVAvisosVivos.Rows)
            {
                if (idDisparoAviso == (int)row.Tag)
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        // First throws if aviso has no disparo with this id, even though a row for
                        // it exists.
                        ActualizarUltimaAccionAvisoVivo(row, dc, aviso, aviso.Disparos.First(x => x.Disparo.IDDisparoAviso == idDisparoAviso));
                        return;
                    }
                }
            }
            NuevoAvisoVivo(aviso, idDisparoAviso);
        }

        /// <summary>
        /// Builds a full row for the disparo and returns its index; the caller above ignores the
        /// returned value.
        /// </summary>
        private int? NuevoAvisoVivo(AvisoVivo aviso, int idDisparoAviso)
        {
            // 0 -> SELECCIONAMOS EL DISPARO CON EL ID, QUE HEMOS RECIBIDO. SI NO FUÉRA CONTENIDO EN aviso, REGRESAMOS NULO.
            DisparoAviso disparo = aviso.Disparos.FirstOrDefault(x => x.Disparo.IDDisparoAviso == idDisparoAviso);

            if (disparo == null)
                return null;

            // 1 -> AÑADIMOS Y RECOGEMOS LA ROW, AÑADIDA.
            int idxRow = this._DGVAvisosVivos.Rows.Add(1);
            // Rows.Add(1) returns the index of the row it created, which is fetched here so its
            // cells can be filled.
            DataGridViewRow row = this._DGVAvisosVivos.Rows[idxRow];

            using (BDDataContext dc = new BDDataContext())
            {
                // 2 -> RELLENAMOS EL TAG Y LOS DATOS DE LA ROW
                row.Tag = idDisparoAviso;
                // Shows the enum member name for the type id; an id with no matching member prints
                // as its number.
                row.Cells[0].Value = ((EnumTipoSistema)aviso.Aviso.IDTipoAviso).ToString();
                row.Cells[1].Value = disparo.Disparo.Fecha.ToString();
                // A zone id with no matching PLA_Zona row leaves the zone cell empty.
                PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == aviso.Aviso.IDZona);
                row.Cells[2].Value = (zona == null ? "" : zona.Nombre);
                row.Cells[3].Value = aviso.Aviso.Texto;

                // 3 -> Y ACTUALIZAMOS LA CELDA CORR. A LA ULTIMA ACCIÓN
                ActualizarUltimaAccionAvisoVivo(row, dc, aviso, disparo);
            }
            return idxRow;
        }

        /// <summary>
        /// Writes "[date]action:performer(resource)" for the most recent action into cell 4, or an
        /// empty string when the disparo has no actions.
        /// </summary>
        private void ActualizarUltimaAccionAvisoVivo(DataGridViewRow row, BDDataContext dc, AvisoVivo aviso, DisparoAviso disparo)
        {
            string txtUltimaAccion = "";

            if (disparo.AccionesRealizadas.Count > 0)
            {
                // OrderBy is stable, so among actions with equal Fecha the one listed last in
                // AccionesRealizadas wins.
                SAAccion_Realizada ultimaAccion = disparo.AccionesRealizadas.OrderBy(x => x.Fecha).Last();
                if (ultimaAccion != null)
                {
                    txtUltimaAccion += "[" + ultimaAccion.Fecha + "]";
                    // Each part sits in its own try, so a failed lookup drops only that part;
                    // FirstOrDefault returning null makes the Nombre access throw, and the empty
                    // catch swallows it.
                    try // 1- Añadimos la acción:
                    {
                        txtUltimaAccion += dc.SBA_TipoAccions.FirstOrDefault(x => x.ID == ultimaAccion.IDTipoAccion).Nombre;
                    }
                    catch { }
                    txtUltimaAccion += ":";
                    try // 2- Añadimos el realizador:
                    {
                        txtUltimaAccion += ultimaAccion.Realizador.ToString();
                    }
                    catch { }
                    // The resource part is appended only when IDRecursoMedio has a value.
                    try // 3- Añadimos el recurso a través del cual se realizó la acción.:
                    {
                        if (ultimaAccion.IDRecursoMedio.HasValue)
                            txtUltimaAccion += "(" + dc.REC_Recursos.FirstOrDefault(x => x.ID == ultimaAccion.IDRecursoMedio.Value).Nombre + ")";
                    }
                    catch { }
                }
            }

            row.Cells[4].Value = txtUltimaAccion;
        }

        /// <summary>
        /// Removes rows whose Tag equals idDisparoAviso.
        /// </summary>
        internal void EliminarAvisoVivo(int idDisparoAviso)
        {
            for (int i = 0; i < this._DGVAvisosVivos.Rows.Count; i++)
            {
                if ((int)this._DGVAvisosVivos.Rows[i].Tag == idDisparoAviso)
                {
                    this._DGVAvisosVivos.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Drops every live-alert row without touching the log grid.
        /// </summary>
        internal void LimpiarListaAvisos()
        {
            this._DGVAvisosVivos.Rows.Clear();
        }
        #endregion


        #region BOTONES
        private void cZona_Click(object sender, PGNucleo.GestorClase.CampoBoton campo, EventArgs e)
        {
        }

        private void cOrigen_Click(object sender, PGNucleo.GestorClase.CampoBoton campo, EventArgs e)
        {
        }

        private void cDestinos_Click(object sender, PGNucleo.GestorClase.CampoBoton campo, EventArgs e)
        {
        }

        private void _BEnviarAviso_Click(object sender, EventArgs e)
        {
        }

        private void _BEnviarAlarma_Click(object sender, EventArgs e)
        {
        }

        private void CrearNuevoAviso()
        {
        }

        private void CrearNuevaProgramacion(PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso programacion)
        {
        }

        private void _BCrearNuevo_Click(object sender, EventArgs e)
        {
        }

        private void _BLanzarAviso_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Each of the three schedule buttons passes a new schedule of its own type to
        /// CrearNuevaProgramacion; Load uses the immediate type.
        /// </summary>
        private void _BNuevaProgramacionInmediata_Click(object sender, EventArgs e)
        {
            CrearNuevaProgramacion(new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato());
        }

        private void _BNuevaProgramacionPeriodica_Click(object sender, EventArgs e)
        {
            CrearNuevaProgramacion(new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Periodico());
        }

        private void _BNuevaProgramacionFechasEspecificas_Click(object sender, EventArgs e)
        {
            CrearNuevaProgramacion(new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_FechasEspecificas());
        }
        #endregion

        #region DISEÑADOR
        /// <summary>
        /// Disposes the designer container before letting the base window release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three categories: panel 1 holds the live grid, panel 2 the log, and panel 3
        /// the composer. _GCAviso is bound to SAAviso and _GCProgramacion to the immediate schedule
        /// type. _BEnviar1000Avisos is wired to _BEnviarAviso_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FServicio_AlarmasResidenciales));
            PGNucleo.GestorClase.CampoFecha campoFecha1 = new PGNucleo.GestorClase.CampoFecha();
            PGNucleo.GestorClase.CampoCheck campoCheck1 = new PGNucleo.GestorClase.CampoCheck();
            PGNucleo.GestorClase.OrigenDatos_Objeto origenDatos_Objeto1 = new PGNucleo.GestorClase.OrigenDatos_Objeto();
            PGNucleo.GestorClase.CampoRotulo campoRotulo1 = new PGNucleo.GestorClase.CampoRotulo();
            PGNucleo.GestorClase.CampoNumero campoNumero1 = new PGNucleo.GestorClase.CampoNumero();
            PGNucleo.GestorClase.CampoCombo campoCombo1 = new PGNucleo.GestorClase.CampoCombo();
            PGNucleo.GestorClase.CampoFecha campoFecha2 = new PGNucleo.GestorClase.CampoFecha();
            PGNucleo.GestorClase.CampoCombo campoCombo2 = new PGNucleo.GestorClase.CampoCombo();
            PGNucleo.GestorClase.CampoTexto campoTexto1 = new PGNucleo.GestorClase.CampoTexto();
            PGNucleo.GestorClase.CampoRotulo campoRotulo2 = new PGNucleo.GestorClase.CampoRotulo();
            PGNucleo.GestorClase.CampoBoton campoBoton1 = new PGNucleo.GestorClase.CampoBoton();
            PGNucleo.GestorClase.CampoRotulo campoRotulo3 = new PGNucleo.GestorClase.CampoRotulo();
            PGNucleo.GestorClase.CampoBoton campoBoton2 = new PGNucleo.GestorClase.CampoBoton();
            PGNucleo.GestorClase.CampoRotulo campoRotulo4 = new PGNucleo.GestorClase.CampoRotulo();
            PGNucleo.GestorClase.CampoBoton campoBoton3 = new PGNucleo.GestorClase.CampoBoton();
            PGNucleo.GestorClase.CampoBoton campoBoton4 = new PGNucleo.GestorClase.CampoBoton();
            PGNucleo.GestorClase.CampoRotulo campoRotulo5 = new PGNucleo.GestorClase.CampoRotulo();
            PGNucleo.GestorClase.CampoNumero campoNumero2 = new PGNucleo.GestorClase.CampoNumero();
            PGNucleo.GestorClase.CampoCombo campoCombo3 = new PGNucleo.GestorClase.CampoCombo();
            PGNucleo.GestorClase.OrigenDatos_Objeto origenDatos_Objeto2 = new PGNucleo.GestorClase.OrigenDatos_Objeto();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana1 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana2 = new PGNucleo.PGVentana.PGCategoriaVentana();
            PGNucleo.PGVentana.PGCategoriaVentana pgCategoriaVentana3 = new PGNucleo.PGVentana.PGCategoriaVentana();
            this._BGuardar = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._HCabeceraError = new ComponentFactory.Krypton.Toolkit.KryptonHeader();
            this._GridLogAlarmas = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Col_Fecha = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Origen = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Texto = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._DGVAvisosVivos = new ComponentFactory.Krypton.Toolkit.KryptonDataGridView();
            this.Col_TipoAviso = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Creacion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_Zona = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_TextoAviso = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Col_UltimaAccion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.kryptonHeaderGroup1 = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this._BLanzarAviso = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._HGProgramacion = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this._BNuevaProgramacionInmediata = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._BNuevaProgramacionPeriodica = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._BNuevaProgramacionFechasEspecificas = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._GCProgramacion = new PGNucleo.GestorClase();
            this._HGAviso = new ComponentFactory.Krypton.Toolkit.KryptonHeaderGroup();
            this._BCrearNuevo = new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup();
            this._GCAviso = new PGNucleo.GestorClase();
            this._BEnviarAlarma = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this._BEnviar1000Avisos = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).BeginInit();
            this.PanelCategoria1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).BeginInit();
            this.PanelCategoria2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).BeginInit();
            this.PanelCategoria3.SuspendLayout();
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
            ((System.ComponentModel.ISupportInitialize)(this._GridLogAlarmas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVAvisosVivos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1.Panel)).BeginInit();
            this.kryptonHeaderGroup1.Panel.SuspendLayout();
            this.kryptonHeaderGroup1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._HGProgramacion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._HGProgramacion.Panel)).BeginInit();
            this._HGProgramacion.Panel.SuspendLayout();
            this._HGProgramacion.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._GCProgramacion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._HGAviso)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._HGAviso.Panel)).BeginInit();
            this._HGAviso.Panel.SuspendLayout();
            this._HGAviso.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._GCAviso)).BeginInit();
            this.SuspendLayout();
            // 
            // PanelCategoria1
            // 
            this.PanelCategoria1.Controls.Add(this._DGVAvisosVivos);
            // 
            // PanelCategoria2
            // 
            this.PanelCategoria2.Controls.Add(this._GridLogAlarmas);
            // 
            // PanelCategoria3
            // 
            this.PanelCategoria3.Controls.Add(this.kryptonHeaderGroup1);
            this.PanelCategoria3.Controls.Add(this._BEnviarAlarma);
            this.PanelCategoria3.Controls.Add(this._BEnviar1000Avisos);
            // 
            // _BGuardar
            // 
            resources.ApplyResources(this._BGuardar, "_BGuardar");
            this._BGuardar.Name = "_BGuardar";
            this._BGuardar.Values.Text = resources.GetString("_BGuardar.Values.Text");
            this._BGuardar.Click += new System.EventHandler(this._BGuardar_Click);
            // 
            // _HCabeceraError
            // 
            resources.ApplyResources(this._HCabeceraError, "_HCabeceraError");
            this._HCabeceraError.Name = "_HCabeceraError";
            this._HCabeceraError.StateCommon.Content.ShortText.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._HCabeceraError.Values.Description = resources.GetString("_HCabeceraError.Values.Description");
            this._HCabeceraError.Values.Heading = resources.GetString("_HCabeceraError.Values.Heading");
            this._HCabeceraError.Values.Image = ((System.Drawing.Image)(resources.GetObject("_HCabeceraError.Values.Image")));
            // 
            // _GridLogAlarmas
            // 
            this._GridLogAlarmas.AllowUserToAddRows = false;
            this._GridLogAlarmas.AllowUserToDeleteRows = false;
            this._GridLogAlarmas.AllowUserToResizeRows = false;
            this._GridLogAlarmas.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Col_Fecha,
            this.Col_Origen,
            this.Col_Texto});
            resources.ApplyResources(this._GridLogAlarmas, "_GridLogAlarmas");
            this._GridLogAlarmas.Name = "_GridLogAlarmas";
            this._GridLogAlarmas.RowHeadersVisible = false;
            // 
            // Col_Fecha
            // 
            resources.ApplyResources(this.Col_Fecha, "Col_Fecha");
            this.Col_Fecha.Name = "Col_Fecha";
            // 
            // Col_Origen
            // 
            resources.ApplyResources(this.Col_Origen, "Col_Origen");
            this.Col_Origen.Name = "Col_Origen";
            // 
            // Col_Texto
            // 
            this.Col_Texto.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Col_Texto, "Col_Texto");
            this.Col_Texto.Name = "Col_Texto";
            // 
            // _DGVAvisosVivos
            // 
            this._DGVAvisosVivos.AllowUserToAddRows = false;
            this._DGVAvisosVivos.AllowUserToDeleteRows = false;
            this._DGVAvisosVivos.AllowUserToResizeRows = false;
            this._DGVAvisosVivos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Col_TipoAviso,
            this.Col_Creacion,
            this.Col_Zona,
            this.Col_TextoAviso,
            this.Col_UltimaAccion});
            resources.ApplyResources(this._DGVAvisosVivos, "_DGVAvisosVivos");
            this._DGVAvisosVivos.Name = "_DGVAvisosVivos";
            this._DGVAvisosVivos.RowHeadersVisible = false;
            // 
            // Col_TipoAviso
            // 
            resources.ApplyResources(this.Col_TipoAviso, "Col_TipoAviso");
            this.Col_TipoAviso.Name = "Col_TipoAviso";
            // 
            // Col_Creacion
            // 
            resources.ApplyResources(this.Col_Creacion, "Col_Creacion");
            this.Col_Creacion.Name = "Col_Creacion";
            // 
            // Col_Zona
            // 
            resources.ApplyResources(this.Col_Zona, "Col_Zona");
            this.Col_Zona.Name = "Col_Zona";
            // 
            // Col_TextoAviso
            // 
            resources.ApplyResources(this.Col_TextoAviso, "Col_TextoAviso");
            this.Col_TextoAviso.Name = "Col_TextoAviso";
            // 
            // Col_UltimaAccion
            // 
            this.Col_UltimaAccion.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Col_UltimaAccion, "Col_UltimaAccion");
            this.Col_UltimaAccion.Name = "Col_UltimaAccion";
            // 
            // kryptonHeaderGroup1
            // 
            resources.ApplyResources(this.kryptonHeaderGroup1, "kryptonHeaderGroup1");
            this.kryptonHeaderGroup1.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this._BLanzarAviso});
            this.kryptonHeaderGroup1.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Custom1;
            this.kryptonHeaderGroup1.HeaderVisibleSecondary = false;
            this.kryptonHeaderGroup1.Name = "kryptonHeaderGroup1";
            this.kryptonHeaderGroup1.Panel.Controls.Add(this._HGProgramacion);
            this.kryptonHeaderGroup1.Panel.Controls.Add(this._HGAviso);
            this.kryptonHeaderGroup1.ValuesPrimary.Heading = resources.GetString("kryptonHeaderGroup1.ValuesPrimary.Heading");
            this.kryptonHeaderGroup1.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("kryptonHeaderGroup1.ValuesPrimary.Image")));
            // 
            // _BLanzarAviso
            // 
            resources.ApplyResources(this._BLanzarAviso, "_BLanzarAviso");
            this._BLanzarAviso.UniqueName = "D056DB268EFE475AD056DB268EFE475A";
            this._BLanzarAviso.Click += new System.EventHandler(this._BLanzarAviso_Click);
            // 
            // _HGProgramacion
            // 
            resources.ApplyResources(this._HGProgramacion, "_HGProgramacion");
            this._HGProgramacion.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this._BNuevaProgramacionInmediata,
            this._BNuevaProgramacionPeriodica,
            this._BNuevaProgramacionFechasEspecificas});
            this._HGProgramacion.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Custom1;
            this._HGProgramacion.HeaderVisibleSecondary = false;
            this._HGProgramacion.Name = "_HGProgramacion";
            this._HGProgramacion.Panel.Controls.Add(this._GCProgramacion);
            this._HGProgramacion.ValuesPrimary.Heading = resources.GetString("_HGProgramacion.ValuesPrimary.Heading");
            this._HGProgramacion.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("_HGProgramacion.ValuesPrimary.Image")));
            // 
            // _BNuevaProgramacionInmediata
            // 
            resources.ApplyResources(this._BNuevaProgramacionInmediata, "_BNuevaProgramacionInmediata");
            this._BNuevaProgramacionInmediata.UniqueName = "446E0DC5AAF844F7446E0DC5AAF844F7";
            this._BNuevaProgramacionInmediata.Click += new System.EventHandler(this._BNuevaProgramacionInmediata_Click);
            // 
            // _BNuevaProgramacionPeriodica
            // 
            resources.ApplyResources(this._BNuevaProgramacionPeriodica, "_BNuevaProgramacionPeriodica");
            this._BNuevaProgramacionPeriodica.UniqueName = "22389E2681344AB822389E2681344AB8";
            this._BNuevaProgramacionPeriodica.Click += new System.EventHandler(this._BNuevaProgramacionPeriodica_Click);
            // 
            // _BNuevaProgramacionFechasEspecificas
            // 
            resources.ApplyResources(this._BNuevaProgramacionFechasEspecificas, "_BNuevaProgramacionFechasEspecificas");
            this._BNuevaProgramacionFechasEspecificas.UniqueName = "37752E09D210441537752E09D2104415";
            this._BNuevaProgramacionFechasEspecificas.Click += new System.EventHandler(this._BNuevaProgramacionFechasEspecificas_Click);
            // 
            // _GCProgramacion
            // 
            this._GCProgramacion.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this._GCProgramacion.BackColor = System.Drawing.Color.Transparent;
            campoFecha1.EnOrigenDatos = true;
            resources.ApplyResources(campoFecha1, "campoFecha1");
            campoFecha1.FormatoDateTime = PGNucleo.PGFormatoFecha.FechaHora;
            campoFecha1.Nombre = "UltimaFechaDisparo";
            campoFecha1.SeparacionVertical = 3;
            campoFecha1.Tag = null;
            campoFecha1.ValorInicial = new System.DateTime(2010, 5, 6, 0, 0, 0, 0);
            campoCheck1.EnOrigenDatos = true;
            resources.ApplyResources(campoCheck1, "campoCheck1");
            campoCheck1.Nombre = "Vivo";
            campoCheck1.SeparacionVertical = 3;
            campoCheck1.SoloLectura = true;
            campoCheck1.Tag = null;
            campoCheck1.ValorInicial = false;
            this._GCProgramacion.Configuracion.Add(campoFecha1);
            this._GCProgramacion.Configuracion.Add(campoCheck1);
            resources.ApplyResources(this._GCProgramacion, "_GCProgramacion");
            this._GCProgramacion.ImagenCabecera = null;
            this._GCProgramacion.MostrarCabecera = false;
            this._GCProgramacion.MostrarColumnaChecks = false;
            this._GCProgramacion.Name = "_GCProgramacion";
            origenDatos_Objeto1.ClaseOrigenString = "PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato,PAComun";
            origenDatos_Objeto1.Objeto = null;
            this._GCProgramacion.OrigenDatos = origenDatos_Objeto1;
            this._GCProgramacion.SeparacionCabecera = 13;
            this._GCProgramacion.SeparacionVertical = 3;
            this._GCProgramacion.SoloLectura = false;
            // 
            // _HGAviso
            // 
            resources.ApplyResources(this._HGAviso, "_HGAviso");
            this._HGAviso.ButtonSpecs.AddRange(new ComponentFactory.Krypton.Toolkit.ButtonSpecHeaderGroup[] {
            this._BCrearNuevo});
            this._HGAviso.HeaderStylePrimary = ComponentFactory.Krypton.Toolkit.HeaderStyle.Custom1;
            this._HGAviso.HeaderVisibleSecondary = false;
            this._HGAviso.Name = "_HGAviso";
            this._HGAviso.Panel.Controls.Add(this._GCAviso);
            this._HGAviso.ValuesPrimary.Heading = resources.GetString("_HGAviso.ValuesPrimary.Heading");
            this._HGAviso.ValuesPrimary.Image = ((System.Drawing.Image)(resources.GetObject("_HGAviso.ValuesPrimary.Image")));
            // 
            // _BCrearNuevo
            // 
            resources.ApplyResources(this._BCrearNuevo, "_BCrearNuevo");
            this._BCrearNuevo.UniqueName = "5D61A1BE665C42E45D61A1BE665C42E4";
            // 
            // _GCAviso
            // 
            this._GCAviso.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this._GCAviso.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(campoRotulo1, "campoRotulo1");
            campoRotulo1.Nombre = null;
            campoRotulo1.SeparacionVertical = 3;
            campoRotulo1.Tag = null;
            campoNumero1.EnOrigenDatos = true;
            resources.ApplyResources(campoNumero1, "campoNumero1");
            campoNumero1.Maximo = null;
            campoNumero1.Minimo = null;
            campoNumero1.Nombre = "IDAviso";
            campoNumero1.SeparacionVertical = 3;
            campoNumero1.SeparadorMAC = ':';
            campoNumero1.Tag = null;
            campoNumero1.ValorInicial = null;
            campoNumero1.Visible = false;
            campoCombo1.DisplayMember = "";
            campoCombo1.EnOrigenDatos = true;
            resources.ApplyResources(campoCombo1, "campoCombo1");
            campoCombo1.Nombre = "IDTipoAviso";
            campoCombo1.SeparacionVertical = 3;
            campoCombo1.Tag = null;
            campoCombo1.ValueMember = "";
            campoFecha2.EnOrigenDatos = true;
            resources.ApplyResources(campoFecha2, "campoFecha2");
            campoFecha2.FormatoDateTime = PGNucleo.PGFormatoFecha.FechaHoraCompleta;
            campoFecha2.Nombre = "FechaCreacion";
            campoFecha2.SeparacionVertical = 3;
            campoFecha2.Tag = null;
            campoFecha2.ValorInicial = new System.DateTime(2010, 5, 6, 10, 2, 51, 0);
            campoCombo2.DisplayMember = "Texto";
            campoCombo2.EnOrigenDatos = true;
            resources.ApplyResources(campoCombo2, "campoCombo2");
            campoCombo2.Nombre = "TipoAsignacion";
            campoCombo2.SeparacionVertical = 3;
            campoCombo2.Tag = null;
            campoCombo2.ValueMember = "Valor";
            campoTexto1.EnOrigenDatos = true;
            resources.ApplyResources(campoTexto1, "campoTexto1");
            campoTexto1.Nombre = "Texto";
            campoTexto1.SeparacionVertical = 3;
            campoTexto1.SeparadorMAC = ':';
            campoTexto1.Tag = null;
            campoTexto1.ValorInicial = null;
            resources.ApplyResources(campoRotulo2, "campoRotulo2");
            campoRotulo2.Nombre = null;
            campoRotulo2.SeparacionVertical = 3;
            campoRotulo2.Tag = null;
            campoBoton1.CentrarTexto = false;
            campoBoton1.EnOrigenDatos = true;
            resources.ApplyResources(campoBoton1, "campoBoton1");
            campoBoton1.Nombre = "Origen";
            campoBoton1.SeparacionVertical = 3;
            campoBoton1.Tag = null;
            resources.ApplyResources(campoRotulo3, "campoRotulo3");
            campoRotulo3.Nombre = null;
            campoRotulo3.SeparacionVertical = 3;
            campoRotulo3.Tag = null;
            campoBoton2.CentrarTexto = false;
            campoBoton2.EnOrigenDatos = true;
            resources.ApplyResources(campoBoton2, "campoBoton2");
            campoBoton2.Nombre = "Referencia";
            campoBoton2.SeparacionVertical = 3;
            campoBoton2.Tag = null;
            resources.ApplyResources(campoRotulo4, "campoRotulo4");
            campoRotulo4.Nombre = null;
            campoRotulo4.SeparacionVertical = 3;
            campoRotulo4.Tag = null;
            campoBoton3.Altura = 60;
            campoBoton3.CentrarTexto = false;
            campoBoton3.EnOrigenDatos = true;
            resources.ApplyResources(campoBoton3, "campoBoton3");
            campoBoton3.Nombre = "Destinos";
            campoBoton3.Obligatorio = true;
            campoBoton3.SeparacionVertical = 3;
            campoBoton3.Tag = null;
            campoBoton4.CentrarTexto = false;
            campoBoton4.EnOrigenDatos = true;
            resources.ApplyResources(campoBoton4, "campoBoton4");
            campoBoton4.Nombre = "IDZona";
            campoBoton4.SeparacionVertical = 3;
            campoBoton4.Tag = null;
            resources.ApplyResources(campoRotulo5, "campoRotulo5");
            campoRotulo5.Nombre = null;
            campoRotulo5.SeparacionVertical = 3;
            campoRotulo5.Tag = null;
            resources.ApplyResources(campoNumero2, "campoNumero2");
            campoNumero2.Maximo = null;
            campoNumero2.Minimo = null;
            campoNumero2.Nombre = "Cantidad";
            campoNumero2.SeparacionVertical = 3;
            campoNumero2.SeparadorMAC = ':';
            campoNumero2.Tag = null;
            campoNumero2.ValorInicial = null;
            campoCombo3.DisplayMember = "";
            resources.ApplyResources(campoCombo3, "campoCombo3");
            campoCombo3.Nombre = "TipoAlarma";
            campoCombo3.SeparacionVertical = 3;
            campoCombo3.Tag = null;
            campoCombo3.ValueMember = "";
            this._GCAviso.Configuracion.Add(campoRotulo1);
            this._GCAviso.Configuracion.Add(campoNumero1);
            this._GCAviso.Configuracion.Add(campoCombo1);
            this._GCAviso.Configuracion.Add(campoFecha2);
            this._GCAviso.Configuracion.Add(campoCombo2);
            this._GCAviso.Configuracion.Add(campoTexto1);
            this._GCAviso.Configuracion.Add(campoRotulo2);
            this._GCAviso.Configuracion.Add(campoBoton1);
            this._GCAviso.Configuracion.Add(campoRotulo3);
            this._GCAviso.Configuracion.Add(campoBoton2);
            this._GCAviso.Configuracion.Add(campoRotulo4);
            this._GCAviso.Configuracion.Add(campoBoton3);
            this._GCAviso.Configuracion.Add(campoBoton4);
            this._GCAviso.Configuracion.Add(campoRotulo5);
            this._GCAviso.Configuracion.Add(campoNumero2);
            this._GCAviso.Configuracion.Add(campoCombo3);
            resources.ApplyResources(this._GCAviso, "_GCAviso");
            this._GCAviso.ImagenCabecera = null;
            this._GCAviso.MostrarCabecera = false;
            this._GCAviso.MostrarColumnaChecks = false;
            this._GCAviso.Name = "_GCAviso";
            origenDatos_Objeto2.ClaseOrigenString = "PAComun.SistemaAvisos.SAAviso,PAComun";
            origenDatos_Objeto2.Objeto = null;
            this._GCAviso.OrigenDatos = origenDatos_Objeto2;
            this._GCAviso.SeparacionCabecera = 13;
            this._GCAviso.SeparacionVertical = 3;
            this._GCAviso.SoloLectura = false;
            // 
            // _BEnviarAlarma
            // 
            resources.ApplyResources(this._BEnviarAlarma, "_BEnviarAlarma");
            this._BEnviarAlarma.Name = "_BEnviarAlarma";
            this._BEnviarAlarma.Values.Text = resources.GetString("_BEnviarAlarma.Values.Text");
            this._BEnviarAlarma.Click += new System.EventHandler(this._BEnviarAlarma_Click);
            // 
            // _BEnviar1000Avisos
            // 
            resources.ApplyResources(this._BEnviar1000Avisos, "_BEnviar1000Avisos");
            this._BEnviar1000Avisos.Name = "_BEnviar1000Avisos";
            this._BEnviar1000Avisos.Values.Text = resources.GetString("_BEnviar1000Avisos.Values.Text");
            this._BEnviar1000Avisos.Click += new System.EventHandler(this._BEnviarAviso_Click);
            // 
            // FServicio_AlarmasResidenciales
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
            resources.ApplyResources(pgCategoriaVentana3, "pgCategoriaVentana3");
            pgCategoriaVentana3.IncluirTituloEnDescripcion = true;
            pgCategoriaVentana3.NumPanel = 2;
            pgCategoriaVentana3.Panel = this.PanelCategoria3;
            pgCategoriaVentana3.SoloLectura = false;
            this.Categorias.Add(pgCategoriaVentana1);
            this.Categorias.Add(pgCategoriaVentana2);
            this.Categorias.Add(pgCategoriaVentana3);
            this.Name = "FServicio_AlarmasResidenciales";
            this.Load += new System.EventHandler(this.FServicio_AlarmasTelefonia_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria1)).EndInit();
            this.PanelCategoria1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria2)).EndInit();
            this.PanelCategoria2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PanelCategoria3)).EndInit();
            this.PanelCategoria3.ResumeLayout(false);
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
            ((System.ComponentModel.ISupportInitialize)(this._GridLogAlarmas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._DGVAvisosVivos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1.Panel)).EndInit();
            this.kryptonHeaderGroup1.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.kryptonHeaderGroup1)).EndInit();
            this.kryptonHeaderGroup1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._HGProgramacion.Panel)).EndInit();
            this._HGProgramacion.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._HGProgramacion)).EndInit();
            this._HGProgramacion.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._GCProgramacion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._HGAviso.Panel)).EndInit();
            this._HGAviso.Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._HGAviso)).EndInit();
            this._HGAviso.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._GCAviso)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

    }
}
