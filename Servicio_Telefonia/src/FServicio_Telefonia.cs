/*
 * Shows and edits the telephony service held in this.Servicio, which every handler casts to
 * Servicio_Telefonia. OnActualizarControles copies the service configuration into text boxes,
 * radio buttons and check boxes, and _BGuardar_Click writes them back and saves. The same refresh
 * builds or updates the tables of lines, IP line states, CSTA virtual terminals and DECT phones;
 * each row's Tag holds its source object, or an int id for IP rows. Teleprogramming, read,
 * firmware and xcfg buttons choose target terminals from the database, either all of a resource
 * type or those picked into _LBTerminales. The two small objects _TeleprogST and _TeleprogNex are
 * bound to the two GestorClase grids and filled by LeerDatosDeControles before use. A timer
 * started on Load and stopped by FinVentana refreshes the SIP state.
 */
using System;
using System.Linq;
using System.Drawing;
using PGNucleo;
using PAComun;
using ComponentFactory.Krypton.Toolkit;
using ComponentFactory.Krypton.Navigator;
using ATLinea = Servicio_Telefonia.ATLinea;
using System.Data;
using System.Data.Linq;
using PAComun.ServicioTelefonia;
using BD;
using PAComun.ConfiguracionRecursosXML;
using System.Windows.Forms;
using ProtocoloNex = Protocolo.ParametroTeleprog;
using System.Collections.Generic;
using ListaParams = System.Collections.Generic.List<Protocolo.Configuracion.ParConfig>;

namespace Servicio_Telefonia
{
	public partial class FServicio_Telefonia : PGVentanaServicio
	{
		/// <summary>
		/// Stays false until the first OnActualizarControles builds the lines table. OnIniciar
		/// clears it so the next refresh rebuilds the rows instead of only updating their state
		/// cells.
		/// </summary>
		private bool _TablaLineasCreada;
		/// <summary>
		/// Static 16x16 icons shared by every instance. They go into the image cells of the lines
		/// and DECT tables to show OK or failed state.
		/// </summary>
		private static Image _ImagenOK = PGUtilidades.GenerarBitmapDeImagen(PGNucleo.Properties.Resources.Aceptar, new System.Drawing.Size(16, 16));
		private static Image _ImagenError = PGUtilidades.GenerarBitmapDeImagen(PGNucleo.Properties.Resources.Cancelar, new System.Drawing.Size(16, 16));
		/// <summary>
		/// Fills the Fenbenia parameter combo from enum values. Each ParametroTeleprog value
		/// becomes one item, except 1000 and 1100, which are not added themselves but expand into
		/// eight items each. After them come the text parameters and one fixed item.
		/// </summary>
		public FServicio_Telefonia()
		{
			this.InitializeComponent();
			// Also set by RehacerTablaIP, and cleared when ActualizarEstadoIP rebuilds the whole
			// IP table.
			this._RehacerTablaIP = true;
			// The Velbevel grid takes its field layout from the _TeleprogST object's defaults. It is
			// then bound to that same instance, so LeerDatosDeControles writes into _TeleprogST.
			this._GCParamsVelbevel.OrigenDatos = new GestorClase.OrigenDatos_Objeto(this._TeleprogST);
			this._GCParamsVelbevel.RegenerarConfiguracionDefecto();
			this._GCParamsVelbevel.Objeto = this._TeleprogST;
			List<ParCombo> terminalesNex = new List<ParCombo>();
			int n;
			// Names and values come from the same enum and are in the same order, so index n
			// refers to the same member in both arrays.
			string[] nombres = Enum.GetNames(typeof(Protocolo.ParametroTeleprog));
			Array values = Enum.GetValues(typeof(Protocolo.ParametroTeleprog));
			for (n = 0; n < nombres.Length; n++)
			{
				// Example: value 1000 yields "UCR 1" to "UCR 8" with values 1001 to 1008, and
				// value 1100 yields "TIRADOR 1" to "TIRADOR 8" with values 1101 to 1108.
				if ((int)values.GetValue(n) == 1000)
				{
					for (int uc = 1; uc <= 8; uc++)
					{
						terminalesNex.Add(new ParCombo("UCR " + uc, 1000 + uc));
					}
				}
				else if ((int)values.GetValue(n) == 1100)
				{
					for (int tirador = 1; tirador <= 8; tirador++)
					{
						terminalesNex.Add(new ParCombo("TIRADOR " + tirador, 1100 + tirador));
					}
				}
				else
				{
					// Any other member is listed under its translated text, with its own integer
					// value.
					terminalesNex.Add(new ParCombo(ExtensionesEnum.ToStringTrans((ProtocoloNex)values.GetValue(n)), (int)values.GetValue(n)));
				}
			}
			// Text parameters are listed by their raw enum name, while the numeric ones above go
			// through ExtensionesEnum.ToStringTrans.
			nombres = Enum.GetNames(typeof(Protocolo.ParametroTeleprogTexto));
			values = Enum.GetValues(typeof(Protocolo.ParametroTeleprogTexto));
			n = 0;
			// n is reset to 0 so this loop walks the text enum from its first member.
			for (; n < nombres.Length; n++)
			{
				terminalesNex.Add(new ParCombo(nombres[n], (int)values.GetValue(n)));
			}
			// This value is at least 9000, so choosing it makes the Valor field read-only through
			// _GCParamsNex_ValorCambiado.
			terminalesNex.Add(new ParCombo("VERSIONES_PERIFERICOS", 9001));

			// Parameter 1 is preselected so the Fenbenia combo starts with a value.
			this._TeleprogNex.Parametro = 1;
			// Redraw stays suspended while the two fields are added and positioned, and resumes
			// only once ActualizarPosicionCampos has placed them.
			this._GCParamsFenbenia.SuspenderRepintado = true;
			this._GCParamsFenbenia.OrigenDatos = new GestorClase.OrigenDatos_Objeto(this._TeleprogNex);
			// The field name "Parametro" is both the bound property of _TeleprogNex and the name
			// that _GCParamsNex_ValorCambiado tests. The combo shows Texto and stores Valor from
			// each ParCombo.
			this._GCParamsFenbenia.Configuracion.Add(new GestorClase.CampoCombo("Parámetro", "Parametro", "", terminalesNex, "Texto", "Valor", true));
			this._GCParamsFenbenia.Configuracion.Add(new GestorClase.CampoTexto("Valor", "Valor", "", true));
			this._GCParamsFenbenia.ActualizarPosicionCampos();
			this._GCParamsFenbenia.SuspenderRepintado = false;
		}
		#region Metodos llamados por el planificador

		/// <summary>
		/// Clearing the flag makes the next OnActualizarControles rebuild the lines table from
		/// ControlLineas rather than only update it.
		/// </summary>
		public void OnIniciar()
		{
			this._TablaLineasCreada = false;
		}


		#endregion

		/// <summary>
		/// Both proxy radio buttons are set from the single UsarProxyLocal flag, so exactly one of
		/// them ends up checked. Numbers are shown with ToString and parsed back in
		/// _BGuardar_Click.
		/// </summary>
		protected override void OnActualizarControles(PGServicio servicio)
		{
			Servicio_Telefonia servicioT = servicio as Servicio_Telefonia;
			this._EIPProxy.Text = servicioT.MiConfiguracion.IPProxy;
			this._EPrefijoEntrante.Text = servicioT.MiConfiguracion.PrefijoEntrante;
			this._EPrefijoSaliente.Text = servicioT.MiConfiguracion.PrefijoSaliente;
			this._RBProxyLocal.Checked = servicioT.MiConfiguracion.UsarProxyLocal;
			this._RBProxyExterno.Checked = !servicioT.MiConfiguracion.UsarProxyLocal;

			this._EIPCentral.Text = servicioT.MiConfiguracion.IPCentral;
			this._EPuertoBase.Text = servicioT.MiConfiguracion.PuertoBase.ToString();

			this._ETamAccion.Text = servicioT.MiConfiguracion.DigitosAccion.ToString();
			this._ETamExtension.Text = servicioT.MiConfiguracion.DigitosHabitacion.ToString();

			this._EIPCentralCSTA.Text = servicioT.MiConfiguracion.ConfiguracionCSTA.IPCentral;
			this._CBActivarCSTA.Checked = servicioT.MiConfiguracion.MonitorizacionCSTA;
			this._CBAtenderDECT.Checked = servicioT.MiConfiguracion.AtenderConDECT;

			// After the first build, only the state cells of rows already in the table are
			// refreshed. A line with no row stays missing until a rebuild.
			if (!_TablaLineasCreada)
			{
				this.CrearTablaLineas();
				this._TablaLineasCreada = true;
			}
			else
			{
				ActualizarEstadoLineas();
			}
			// Passing null rebuilds the whole IP table. The CSTA tables are cleared and rebuilt on
			// every refresh.
			ActualizarEstadoIP(null);
			CrearTablaCSTA();

		}

		/// <summary>
		/// Clears and refills the virtual-terminal and DECT grids from MonitorCSTA. Row Tags keep
		/// the source objects, which _BGuardarCSTA_Click and ActualizarEstadoCSTA read back by cell
		/// index, so cells must be added in column order.
		/// </summary>
		private void CrearTablaCSTA()
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			this._DGTerminalesV.Rows.Clear();
			foreach (ConfiguracionServicioTelefonia.TerminalVirtual tv in sT.MonitorCSTA.ListaTVs)
			{
				DataGridViewRow row = new DataGridViewRow();
				row.Tag = tv;
				KryptonDataGridViewTextBoxCell cell1 = new KryptonDataGridViewTextBoxCell();
				cell1.Value = tv.Tipo.ToString();
				row.Cells.Add(cell1);
				KryptonDataGridViewTextBoxCell cell2 = new KryptonDataGridViewTextBoxCell();
				cell2.Value = tv.Extension;
				row.Cells.Add(cell2);
				this._DGTerminalesV.Rows.Add(row);
			}
			this._DGDects.Rows.Clear();
			// A single database context serves the whole loop to look up each phone's resource
			// description.
			using (BDDataContext odc = new BDDataContext())
			{
				foreach (ATMonitorCSTA.Telefono dect in sT.MonitorCSTA.ListaTelefonos)
				{
					DataGridViewRow row = new DataGridViewRow();
					row.Tag = dect;

					KryptonDataGridViewTextBoxCell cell1 = new KryptonDataGridViewTextBoxCell();
					// When a resource with the phone's IDRecurso exists, the cell reads, for
					// example, "Room 12 (2012)". Otherwise it holds only the extension.
					REC_Recurso recurso = odc.REC_Recursos.FirstOrDefault(x => x.ID == dect.IDRecurso);
					if (recurso != null)
					{
						cell1.Value = recurso.Descripcion + " (" + dect.Extension + ")";
					}
					else
					{
						cell1.Value = dect.Extension;
					}
					row.Cells.Add(cell1);

					DataGridViewImageCell cell2 = new DataGridViewImageCell();
					cell2.Value = dect.Monitorizando ? _ImagenOK : _ImagenError;
					row.Cells.Add(cell2);

					KryptonDataGridViewTextBoxCell cell3 = new KryptonDataGridViewTextBoxCell();
					cell3.Value = dect.Estado.ToString();
					row.Cells.Add(cell3);

					KryptonDataGridViewTextBoxCell cell4 = new KryptonDataGridViewTextBoxCell();
					if (dect.Alarma != null)
					{
						cell4.Value = dect.Alarma.ToString();
					}
					else
					{
						cell4.Value = "";
					}
					row.Cells.Add(cell4);

					this._DGDects.Rows.Add(row);
				}
				// Runs after all DECT rows exist. It rewrites their state cells and shows or hides
				// the error header.
				this.ActualizarEstadoCSTA();
			}
		}

		/// <summary>
		/// Rebuilds all rows, ordered by NombreTipoLinea descending. Cells follow the column order:
		/// extension, type, registered icon, state name, state text, extra button. Each Tag holds
		/// the ATLinea, and edit, delete and ActualizarEstadoLineas match on it.
		/// </summary>
		private void CrearTablaLineas()
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			this._DGListaLineas.Rows.Clear();
			foreach (ATLinea linea in sT.ControlLineas.Lineas.OrderByDescending(x => x.NombreTipoLinea))
			{
				DataGridViewRow row = new DataGridViewRow();
				row.Tag = linea;
				KryptonDataGridViewTextBoxCell cell1 = new KryptonDataGridViewTextBoxCell();
				cell1.Value = linea.Extension;
				row.Cells.Add(cell1);
				KryptonDataGridViewTextBoxCell cell2 = new KryptonDataGridViewTextBoxCell();
				cell2.Value = linea.NombreTipoLinea;
				row.Cells.Add(cell2);
				DataGridViewImageCell cell3 = new DataGridViewImageCell();
				cell3.Value = linea.Registrada ? _ImagenOK : _ImagenError;
				row.Cells.Add(cell3);
				KryptonDataGridViewTextBoxCell cell4 = new KryptonDataGridViewTextBoxCell();
				cell4.Value = ATLinea.NombreEstado(linea.Estado);
				row.Cells.Add(cell4);
				KryptonDataGridViewTextBoxCell cell5 = new KryptonDataGridViewTextBoxCell();
				cell5.Value = linea.TextoEstado;
				row.Cells.Add(cell5);

				// Only lines with extra state get a "..." button. Other rows get an empty text
				// cell in the last column.
				if (linea.TieneEstadoExtra)
				{
					KryptonDataGridViewButtonCell cell6 = new KryptonDataGridViewButtonCell();
					cell6.Value = "...";
					row.Cells.Add(cell6);
				}
				else
				{
					KryptonDataGridViewTextBoxCell cell6 = new KryptonDataGridViewTextBoxCell();
					cell6.Value = "";
					row.Cells.Add(cell6);
				}

				this._DGListaLineas.Rows.Add(row);
				
			}
		}

		private void _DGListaLineas_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// Acts only on the last column. RowIndex is negative for the header row, which has no
			// ATLinea Tag.
			if (e.ColumnIndex == this._DGListaLineas.Columns.Count - 1 && !(e.RowIndex < 0))
			{
				((this._DGListaLineas.Rows[e.RowIndex].Tag) as ATLinea).MostrarEstado();
			}
		}

		private void FServicio_AlarmasTelefonia_Load(object sender, EventArgs e)
		{
			// Checking this radio runs its CheckedChanged handler, which enables the terminal
			// selector and its list.
			_RBHabitacion.Checked = true;
			// The xcfg button only applies to the Fenbenia tab. _TCParams_SelectedPageChanged keeps
			// it in step afterwards.
			_Botonxcfg.Enabled = _TCParams.SelectedPage == this._TabNex;
			// The timer ticks every 2000 ms. It is started only if it is not already running, so
			// reloading the window does not restart it.
			if (!this._TActualizaSIP.Enabled)
			{
				this._TActualizaSIP.Start();
			}
		}
		/// <summary>
		/// Actualiza la informacion del estado del interfaz SIP
		/// </summary>
		private void _TActualizaSIP_Tick(object sender, EventArgs e)
		{
			// Any exception ends this tick silently, and the next tick tries again.
			try
			{
				Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
				// Keeps two callers that lock the same timer object from running the body at the
				// same time.
				lock (this._TActualizaSIP)
				{
					// Nothing is shown until the service has a configuration.
					if (sT.MiConfiguracion == null)
					{
						return;
					}
					// Only the local-proxy case updates the label and grid. With an external proxy
					// they keep their last contents.
					if (sT.MiConfiguracion.UsarProxyLocal)
					{
						if (VoIP.Proxy.IsInited())
						{
							this._LEstadoSIP.Text = Properties.Resources.FServicio_Telefonia_Activo;
							// The registration grid is emptied and refilled from the proxy's
							// current list on each tick.
							List<string> regList = VoIP.Proxy.ListaRegistros();
							this._DGRegistrosSIP.Rows.Clear();
							foreach (string registro in regList)
							{
								this._DGRegistrosSIP.Rows.Add(new object[] { registro });
							}
						}
						else
						{
							// Each init error code appends its own resource message. -1 and -2
							// share one message, and any other code falls to the unknown-error
							// text.
							int initError = VoIP.Proxy.GetInitError();
							this._LEstadoSIP.Text = Properties.Resources.FServicio_Telefonia_Inactivo;
							if (initError == -1 || initError == -2)
							{
								this._LEstadoSIP.Text += Properties.Resources.FServicio_Telefonia_ErrorNoSeHaPodidoCrearElThread;
							}
							else if (initError == -3)
							{
								this._LEstadoSIP.Text += Properties.Resources.FServicio_Telefonia_ErrorElPuertoYaEstaEnUso;
							}
							else if (initError == -4)
							{
								this._LEstadoSIP.Text += Properties.Resources.FServicio_Telefonia_ErrorNoSeHanPodidoCrearLosArchivos;
							}
							else if (initError == -5)
							{
								this._LEstadoSIP.Text += Properties.Resources.FServicio_Telefonia_ErrorNoSeHaPodidoIniciarElInterface;
							}
							else
							{
								this._LEstadoSIP.Text += Properties.Resources.FServicio_Telefonia_ErrorDesconocido;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				return;
			}
		}

		/// <summary>
		/// The new-line dialog works on ControlLineas. A line is created only on OK, but the table
		/// is rebuilt either way, and the using block disposes the dialog.
		/// </summary>
		private void _PGLineas_BotonNuevoPulsado(object sender)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			FNuevaLinea vfnl = new FNuevaLinea(sT.ControlLineas);
			using (vfnl)
			{
				if (vfnl.ShowDialog() == DialogResult.OK)
				{
					sT.ControlLineas.CrearLinea(vfnl.Configuracion);
				}
				this.CrearTablaLineas();
			}
		}

		/// <summary>
		/// Exactly one row must be selected; zero or several rows show an error. The row's Tag
		/// gives the ATLinea to remove before the table is rebuilt.
		/// </summary>
		private void _PGLineas_BotonEliminarPulsado(object sender)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			DataGridViewSelectedRowCollection selectedRows = this._DGListaLineas.SelectedRows;
			if (selectedRows.Count != 1)
			{
				PGMessageBox.Error(Properties.Resources.FServicio_Telefonia_HayQueSeleccionarLaLineaAEliminar, Properties.Resources.FServicio_Telefonia_Error);
				return;
			}
			else
			{
				ATLinea lineaActiva = (ATLinea)selectedRows[0].Tag;
				sT.ControlLineas.EliminarLinea(lineaActiva);
				this.CrearTablaLineas();
			}
		}

		/// <summary>
		/// Wired to both save buttons, and also called by _BGuardarCSTA_Click. The three number
		/// fields are parsed first, so if any fails nothing is written. For example, a port of
		/// "5060a" fails TryParse, shows the notice and leaves the configuration unchanged.
		/// </summary>
		private void _BGuardar_Click(object sender, EventArgs e)
		{
			Servicio_Telefonia servicioT = this.Servicio as Servicio_Telefonia;
			if (!int.TryParse(this._EPuertoBase.Text, out int puertoBase) || !int.TryParse(this._ETamAccion.Text, out int digitosAccion) || !int.TryParse(this._ETamExtension.Text, out int digitosHabitacion))
			{
				PGMessageBox.Informar(Properties.Resources.IntroduceUnValorEnteroParaElParametro, Properties.Resources.FServicio_Telefonia_Aviso);
				return;
			}

			// Every field is copied into MiConfiguracion before GrabarConfiguracion, so they are
			// saved together.
			servicioT.MiConfiguracion.IPProxy = this._EIPProxy.Text;
			servicioT.MiConfiguracion.UsarProxyLocal = _RBProxyLocal.Checked;
			servicioT.MiConfiguracion.PrefijoEntrante = this._EPrefijoEntrante.Text;
			servicioT.MiConfiguracion.PrefijoSaliente = this._EPrefijoSaliente.Text;

			servicioT.MiConfiguracion.IPCentral = this._EIPCentral.Text;
			// The port and digit fields must hold plain integers. They were parsed at the start
			// of this method.
			servicioT.MiConfiguracion.PuertoBase = puertoBase;

			servicioT.MiConfiguracion.DigitosAccion = digitosAccion;
			servicioT.MiConfiguracion.DigitosHabitacion = digitosHabitacion;

			servicioT.MiConfiguracion.ConfiguracionCSTA.IPCentral = this._EIPCentralCSTA.Text;
			servicioT.MiConfiguracion.MonitorizacionCSTA = this._CBActivarCSTA.Checked;

			servicioT.MiConfiguracion.AtenderConDECT = _CBAtenderDECT.Checked;

			// The configuration is saved whatever the answer. The service restarts only if the
			// user answers yes.
			servicioT.GrabarConfiguracion();
			if (PGMessageBox.Preguntar(Properties.Resources.FServicio_Telefonia_DeseaAplicarLosCambiosInmediatamente + "\n" + Properties.Resources.FServicio_Telefonia_SiSeAplicanLosCambios, Properties.Resources.FServicio_Telefonia_AplicarCambios))
			{
				servicioT.Reiniciar();
			}

		}

		/// <summary>
		/// Refreshes the SIP state at once instead of waiting for the next timer tick.
		/// </summary>
		private void KryptonPage_VisibleChanged(object sender, EventArgs e)
		{
			this._TActualizaSIP_Tick(sender, e);
		}

		/// <summary>
		/// For each service line, searches the rows for one whose Tag is the same object, then
		/// updates only the icon, state name and state text cells. Lines without a row are skipped.
		/// Extension, type and the extra button keep their built values.
		/// </summary>
		public void ActualizarEstadoLineas()
		{
			Servicio_Telefonia servicioT = this.Servicio as Servicio_Telefonia;
			foreach (ATLinea linea in servicioT.ControlLineas.Lineas)
			{
				DataGridViewRow row = null;
				foreach (DataGridViewRow r in this._DGListaLineas.Rows)
				{
					if (r.Tag == linea)
					{
						row = r; break;
					}
				}
				if (row != null)
				{
					row.Cells[2].Value = linea.Registrada ? _ImagenOK : _ImagenError;
					row.Cells[3].Value = ATLinea.NombreEstado(linea.Estado);
					row.Cells[4].Value = linea.TextoEstado;
				}
			}
		}

		/// <summary>
		/// Requires exactly one selected row. The dialog opens in edit mode with the line's current
		/// configuration, and ModificarLinea runs only on OK. The table is rebuilt in both cases.
		/// </summary>
		private void _PGLineas_BotonEditarPulsado(object sender)
		{
			Servicio_Telefonia servicioT = this.Servicio as Servicio_Telefonia;
			DataGridViewSelectedRowCollection selectedRows = this._DGListaLineas.SelectedRows;
			if (selectedRows.Count != 1)
			{
				PGMessageBox.Error(Properties.Resources.FServicio_Telefonia_HayQueSeleccionarLaLineaAEditar, Properties.Resources.FServicio_Telefonia_Error);
				return;
			}
			else
			{
				ATLinea lineaEditar = (ATLinea)selectedRows[0].Tag;

				FNuevaLinea vfnl = new FNuevaLinea(servicioT.ControlLineas);
				vfnl.Editando = true;
				vfnl.Configuracion = lineaEditar.Configuracion;
				using (vfnl)
				{
					if (vfnl.ShowDialog() == DialogResult.OK)
					{
						servicioT.ControlLineas.ModificarLinea(lineaEditar, vfnl.Configuracion);
					}
					this.CrearTablaLineas();
				}
			}
		}

		/// <summary>
		/// Blocks every character except digits and backspace (code 8) unless Ctrl or Alt is held,
		/// so shortcuts such as Ctrl+V still get through. For example, typing "-" is discarded.
		/// Because of that, _BGuardar_Click still parses the text.
		/// </summary>
		private void _SoloNumeros_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsDigit(e.KeyChar) && (e.KeyChar != 8) && ((ModifierKeys & (Keys.Control | Keys.Alt)) == 0))
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Rebuilds TiposAlarma from the virtual-terminal grid. Each row gives a new
		/// TerminalVirtual with the old Tipo and the extension edited in cell 1; an empty cell
		/// leaves Extension at its default. The shared save then parses, stores and offers a
		/// restart.
		/// </summary>
		private void _BGuardarCSTA_Click(object sender, EventArgs e)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			sT.MiConfiguracion.ConfiguracionCSTA.TiposAlarma.Clear();
			foreach (DataGridViewRow row in this._DGTerminalesV.Rows)
			{
				ConfiguracionServicioTelefonia.TerminalVirtual tvOld = row.Tag as ConfiguracionServicioTelefonia.TerminalVirtual;
				ConfiguracionServicioTelefonia.TerminalVirtual tvNew = new ConfiguracionServicioTelefonia.TerminalVirtual();
				tvNew.Tipo = tvOld.Tipo;
				if (row.Cells[1].Value != null)
				{
					tvNew.Extension = row.Cells[1].Value.ToString();
				}
				sT.MiConfiguracion.ConfiguracionCSTA.TiposAlarma.Add(tvNew);
			}
			this._BGuardar_Click(sender, e);
		}

		/// <summary>
		/// Rewrites the icon, state and alarm cells of each DECT row from the phone in its Tag. The
		/// warning header is shown if at least one phone is not monitoring, and hidden when all are
		/// or when there are no rows. Example: three phones with one failing makes the header
		/// visible.
		/// </summary>
		internal void ActualizarEstadoCSTA()
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			bool mostrarError = false;
			foreach (DataGridViewRow row in this._DGDects.Rows)
			{
				ATMonitorCSTA.Telefono dect = row.Tag as ATMonitorCSTA.Telefono;
				row.Cells[1].Value = dect.Monitorizando ? _ImagenOK : _ImagenError;
				if (!dect.Monitorizando)
				{
					mostrarError = true;
				}
				row.Cells[2].Value = dect.Estado.ToString();
				if (dect.Alarma != null)
				{
					row.Cells[3].Value = dect.Alarma.ToString();
				}
				else
				{
					row.Cells[3].Value = "";
				}
			}
			if (mostrarError)
			{
				this._HCabeceraError.Values.Heading = Properties.Resources.FServicio_Telefonia_AlgunaDeLasExtensionesNoSeEstaMonitorizando;
				this._HCabeceraError.Visible = true;
				this._HCabeceraError.Values.Image = PGNucleo.Properties.Resources.Warning;
			}
			else
			{
				this._HCabeceraError.Visible = false;
			}
		}

		/// <summary>
		/// Sends a LEER_TIPO_TERMINAL request to terminal id 13, with no value.
		/// </summary>
		private void kryptonButton1_Click(object sender, EventArgs e)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			sT.ControlLineas.Teleprogramar(13, (int)Protocolo.ParametroTeleprogramacionVelbevel.LEER_TIPO_TERMINAL, null, null);
		}
		/// <summary>
		/// Bound to _GCParamsVelbevel. The grid writes the chosen enum parameter and the value text
		/// into it.
		/// </summary>
		internal class TeleprogManualVelbevel
		{
			public Protocolo.ParametroTeleprogramacionVelbevel Parametro { get; set; }
			public string Valor { get; set; }
		}
		/// <summary>
		/// Parametro is an int because the combo mixes values from two enums with synthetic ones
		/// such as 1001 to 1008 and 9001.
		/// </summary>
		internal class TeleprogManualFenbenia
		{
			public int Parametro { get; set; }
			public string Valor { get; set; }
		}
		/// <summary>
		/// Both instances stay bound to their grids for the window's lifetime, so they keep the
		/// last values read between clicks.
		/// </summary>
		TeleprogManualVelbevel _TeleprogST = new TeleprogManualVelbevel();
		TeleprogManualFenbenia _TeleprogNex = new TeleprogManualFenbenia();
		/// <summary>
		/// Reads both grids into their objects, then targets either all terminals or those in
		/// _LBTerminales. With all terminals, the IP tab handles resource type -44 and the other
		/// tabs resource type -5, each checked by model. The closing notice appears on any path
		/// that does not return early, even when no terminal matched.
		/// </summary>
		private void _BTeleprog_Click(object sender, EventArgs e)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			using (BDDataContext ODC = new BDDataContext())
			{
				_GCParamsVelbevel.LeerDatosDeControles();
				_GCParamsFenbenia.LeerDatosDeControles();
				// At least one target radio button must be checked.
				if (!_RBTodas.Checked && !_RBHabitacion.Checked)
				{
					PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
					return;
				}
				else if (_RBTodas.Checked)
				{
					// Both IP fields are checked, and the code parsed, before any database work.
					if (_TCParams.SelectedPage == this._TabIP)
					{
						#region Modelo IP
						if (string.IsNullOrEmpty(this._ECodigoIP.Text) || string.IsNullOrEmpty(this._EValorIP.Text))
						{
							PGMessageBox.Avisar(Properties.Resources.DebeIntroducirUnParametroATeleprogramarYSuValor, Properties.Resources.FServicio_Telefonia_Aviso);
							return;
						}
						int parametro;
						string valor = _EValorIP.Text;
						if (!int.TryParse(this._ECodigoIP.Text, out parametro))
						{
							PGMessageBox.Informar(Properties.Resources.IntroduceUnValorEnteroParaElParametro, Properties.Resources.FServicio_Telefonia_Aviso);
							return;
						}
						// A stored parameter with the same id is added if missing or changed if
						// different. hayCambio is set only then. Example: stored "5" and new "5"
						// skips the database write, but the teleprogramming is still sent.
						foreach (REC_Recurso terminal in ODC.REC_Recursos.Where(x => x.IDTipoRecurso == -44))
						{
							bool hayCambio = false;
							NX0015 config = ExtensionBD.LeerConfiguracion(terminal) as NX0015;
							ListaParams listaParametros = config.Params;
							Protocolo.Configuracion.ParConfig p = null;
							p = listaParametros.FirstOrDefault(x => x.IDParametro == parametro);
							if (p == null)
							{
								p = new Protocolo.Configuracion.ParConfig();
								p.IDParametro = parametro;
								p.Valor = valor;
								listaParametros.Add(p);
								hayCambio = true;
							}
							else if (p.Valor != valor)
							{
								p.Valor = valor;
								hayCambio = true;
							}
							if (hayCambio)
							{
								// The CambioConfiguracion flag is read before the configuration is
								// written. After SubmitChanges the state row is reloaded from the
								// database, the saved value is put back and submitted again. This
								// leaves the flag as it was before the write.
								REC_EstadoConfiguracionRecurso EstadoConfigTerminal = ODC.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
								bool bitCambioConfiguracion = false;
								if (EstadoConfigTerminal != null)
								{
									bitCambioConfiguracion = EstadoConfigTerminal.CambioConfiguracion;
								}

								ExtensionBD.EscribirConfiguracion(terminal, config);
								ODC.SubmitChanges();

								if (EstadoConfigTerminal != null)
								{
									ODC.Refresh(RefreshMode.OverwriteCurrentValues, EstadoConfigTerminal);
									EstadoConfigTerminal.CambioConfiguracion = bitCambioConfiguracion;
									ODC.SubmitChanges();
								}
							}
							// Sent for every terminal of the type, whether or not its stored
							// configuration changed. The code text already passed TryParse, so
							// int.Parse succeeds.
							sT.ControlLineas.Teleprogramar(terminal.ID, int.Parse(_ECodigoIP.Text), _EValorIP.Text, null);
						}
						#endregion
					}
					else
					{
						foreach (REC_Recurso terminal in ODC.REC_Recursos.Where(x => x.IDTipoRecurso == -5))//Terminal principal (minibases o SNT260)
						{
							ConfiguracionRecursoXML config = ExtensionBD.LeerConfiguracion(terminal);
							Terminal terminalDescripcion = config as Terminal;
							// With all terminals selected, the Fenbenia tab targets only
							// Fenbenia_Telefono. The selected-list branch below also accepts
							// Fenbenia_Radio.
							if (_TCParams.SelectedPage == _TabNex)
							{
								if (terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.Fenbenia_Telefono)
								{
									// With no manual code, the combo parameter is used. For
									// TELEFONO with an empty value, the terminal's own configured
									// phone number is sent.
									if (string.IsNullOrEmpty(this._CodManual.Text))
									{
										// The fallback goes into a local, so _TeleprogNex.Valor
										// stays empty and each terminal gets its own number.
										string valorNex = _TeleprogNex.Valor;
										if (_TeleprogNex.Parametro == (int)Protocolo.ParametroTeleprog.TELEFONO)
										{
											if (string.IsNullOrEmpty(_TeleprogNex.Valor))
											{
												valorNex = terminalDescripcion.Telefono;
											}
										}
										sT.ControlLineas.Teleprogramar(terminal.ID, _TeleprogNex.Parametro, valorNex, null);
									}
									else
									{
										// When a manual code is typed it replaces the combo
										// parameter. It must parse as an int.
										if (!int.TryParse(this._CodManual.Text, out int codManual))
										{
											PGMessageBox.Informar(Properties.Resources.IntroduceUnValorEnteroParaElParametro, Properties.Resources.FServicio_Telefonia_Aviso);
											return;
										}
										sT.ControlLineas.Teleprogramar(terminal.ID, codManual, _TeleprogNex.Valor, null);
									}
								}
							}
							else
							{
								// On the other tabs, only SNT260 and SNT170 terminals are
								// teleprogrammed.
								if (terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.SNT260 || terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.SNT170)
								{
									// Velbevel parameter 0 with an empty value likewise falls back
									// to the terminal's configured phone number.
									string valorST = _TeleprogST.Valor;
									if (_TeleprogST.Parametro == 0)
									{
										if (string.IsNullOrEmpty(_TeleprogST.Valor))
										{
											valorST = terminalDescripcion.Telefono;
										}
									}
									sT.ControlLineas.Teleprogramar(terminal.ID, (int)_TeleprogST.Parametro, valorST, null);
								}
							}
						}
					}
				}
				else
				{
					// An empty list stops here and sends nothing.
					if (this._LBTerminales.Items.Count == 0)
					{
						PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
						return;
					}
					// Each item's Valor is a resource id stored by _BSelTerminales_Click. Ids no
					// longer in the database are skipped.
					foreach (ParCombo pr in this._LBTerminales.Items.Cast<ParCombo>())
					{
						int IDTerminal = (int)pr.Valor;
						REC_Recurso terminal = ODC.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
						if (terminal != null)
						{
							// Here the resource type, not the selected tab, chooses the IP path: a
							// type -44 terminal uses the IP code and value fields whatever the
							// tab.
							if (terminal.IDTipoRecurso == -44)
							{
								#region Modelo IP

								NX0015 config = ExtensionBD.LeerConfiguracion(terminal) as NX0015;
								bool hayCambio = false;
								// The code is parsed inside the loop, so a bad value stops at the
								// first IP terminal, after earlier list items have already been
								// sent.
								if (!int.TryParse(this._ECodigoIP.Text, out int parametro))
								{
									PGMessageBox.Informar("Introduce un valor entero para el parametro", Properties.Resources.FServicio_Telefonia_Aviso);
									return;
								}
								string valor = _EValorIP.Text;
								ListaParams listaParametros = config.Params;

								Protocolo.Configuracion.ParConfig p = null;
								p = listaParametros.FirstOrDefault(x => x.IDParametro == parametro);
								if (p == null)
								{
									p = new Protocolo.Configuracion.ParConfig();
									p.IDParametro = parametro;
									p.Valor = valor;
									listaParametros.Add(p);
									hayCambio = true;
								}
								else if (p.Valor != valor)
								{
									p.Valor = valor;
									hayCambio = true;
								}
								if (hayCambio)
								{
									REC_EstadoConfiguracionRecurso EstadoConfigTerminal = ODC.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
									bool bitCambioConfiguracion = false;
									if (EstadoConfigTerminal != null)
									{
										bitCambioConfiguracion = EstadoConfigTerminal.CambioConfiguracion;
									}

									ExtensionBD.EscribirConfiguracion(terminal, config);
									ODC.SubmitChanges();

									if (EstadoConfigTerminal != null)
									{
										ODC.Refresh(RefreshMode.OverwriteCurrentValues, EstadoConfigTerminal);
										EstadoConfigTerminal.CambioConfiguracion = bitCambioConfiguracion;
										ODC.SubmitChanges();
									}
								}
								sT.ControlLineas.Teleprogramar(terminal.ID, int.Parse(_ECodigoIP.Text), _EValorIP.Text, null);
								#endregion
							}
							else
							{
								// Terminals whose configuration is not a Terminal are skipped.
								Terminal terminalDescripcion = ExtensionBD.LeerConfiguracion(terminal) as Terminal;
								if (terminalDescripcion != null)
								{
									// On the Fenbenia tab, only Fenbenia models are sent. Through
									// the else-if, SNT260 and SNT170 terminals are sent only when
									// another tab is selected.
									if (_TCParams.SelectedPage == this._TabNex)
									{
										if (terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.Fenbenia_Telefono || terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.Fenbenia_Radio)
										{
											if (string.IsNullOrEmpty(this._CodManual.Text))
											{
												string valorNex = _TeleprogNex.Valor;
												if (_TeleprogNex.Parametro == (int)Protocolo.ParametroTeleprog.TELEFONO)
												{
													if (string.IsNullOrEmpty(_TeleprogNex.Valor))
													{
														if (string.IsNullOrEmpty(_TeleprogNex.Valor))
														{
															valorNex = terminalDescripcion.Telefono;
														}
													}
												}
												sT.ControlLineas.Teleprogramar(terminal.ID, _TeleprogNex.Parametro, valorNex, null);
											}
											else
											{
												if (!int.TryParse(this._CodManual.Text, out int codManual))
												{
													PGMessageBox.Informar(Properties.Resources.IntroduceUnValorEnteroParaElParametro, Properties.Resources.FServicio_Telefonia_Aviso);
													return;
												}
												sT.ControlLineas.Teleprogramar(terminal.ID, codManual, _TeleprogNex.Valor, null);
											}
										}
									}
									else if (terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.SNT260 || terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.SNT170)
									{
										string valorST = _TeleprogST.Valor;
										if (_TeleprogST.Parametro == 0)
										{
											if (string.IsNullOrEmpty(_TeleprogST.Valor))
											{
												valorST = terminalDescripcion.Telefono;
											}
										}
										sT.ControlLineas.Teleprogramar(IDTerminal, (int)_TeleprogST.Parametro, valorST, null);
									}
								}
							}
						}
					}
				}
				PGMessageBox.Avisar(Properties.Resources.LaTeleprogramacionSeHaConfiguradoCorrectamenteElProcesoDeProgramacionComenzaraEnBreve);
			}
		}

		/// <summary>
		/// Handles the Velbevel grid. When Parametro changes, Valor becomes read-only for
		/// LEER_TIPO_TERMINAL and editable otherwise. A value that is not that enum gives null,
		/// compares false and leaves Valor editable.
		/// </summary>
		private void _GCParams_ValorCambiado(object sender, GestorClase.Campo campo, EventArgs e)
		{
			if (campo.Nombre == "Parametro")
			{
				if ((campo.Valor as Protocolo.ParametroTeleprogramacionVelbevel?) == Protocolo.ParametroTeleprogramacionVelbevel.LEER_TIPO_TERMINAL)
				{
					this._GCParamsVelbevel["Valor"].SoloLectura = true;
				}
				else
				{
					this._GCParamsVelbevel["Valor"].SoloLectura = false;
				}
			}
		}
		/// <summary>
		/// Valor becomes read-only for codes of 9000 and above, for example 9001, and stays
		/// editable for codes such as 1005. A null value compares false and leaves Valor editable.
		/// </summary>
		private void _GCParamsNex_ValorCambiado(object sender, GestorClase.Campo campo, EventArgs e)
		{
			if (campo.Nombre == "Parametro")
			{
				if ((campo.Valor as int?) >= 9000)
				{
					this._GCParamsFenbenia["Valor"].SoloLectura = true;
				}
				else
				{
					this._GCParamsFenbenia["Valor"].SoloLectura = false;
				}
			}
		}

		/// <summary>
		/// Removes finished teleprogrammings from ControlLineas, then resynchronises the grid.
		/// </summary>
		private void _BLimpiarTerminadas_Click(object sender, EventArgs e)
		{
			(this.Servicio as Servicio_Telefonia).ControlLineas.LimpiarTeleprogTerminadas();
			this._BActualizar_Click(sender, e);
		}

		/// <summary>
		/// Collects the selected rows whose teleprogramming is not PROCESANDO, so a selected entry
		/// that is still processing stays. The list may be empty. The grid is then resynchronised.
		/// </summary>
		private void _BEliminarSelec_Click(object sender, EventArgs e)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			List<ATControlLineas.Teleprogramacion> lstABorrar = new List<ATControlLineas.Teleprogramacion>();
			foreach (DataGridViewRow entry in this._DGTeleprogs.Rows)
			{
				ATControlLineas.Teleprogramacion tp = entry.Tag as ATControlLineas.Teleprogramacion;
				if (tp.Estado != EstadoTeleprogramacion.PROCESANDO && entry.Selected)
				{
					lstABorrar.Add(tp);
				}
			}
			sT.ControlLineas.EliminarTeleprogs(lstABorrar);
			this._BActualizar_Click(sender, e);
		}

		/// <summary>
		/// The search view depends on the tab: the IP tab lists type -44 resources, the others
		/// types -5 or -26, each joined to its zone. IDRecurso is a hidden result column used as
		/// the id.
		/// </summary>
		private void _BSelTerminales_Click(object sender, EventArgs e)
		{
			PGNucleo.Clases.Areas.PGBuscador.PGConfigBuscadorSQL PGCBSQL = new PGNucleo.Clases.Areas.PGBuscador.PGConfigBuscadorSQL();
			PGCBSQL.Titulo = Properties.Resources.FServicio_Telefonia_BuscarTerminales;
			if (_TCParams.SelectedPage == this._TabIP)
			{
				PGCBSQL.VistaSQL = "SELECT REC_Recurso.ID IDRecurso,REC_Recurso.Descripcion DescRecurso,PLA_Zona.Nombre NombreZona " +
					"FROM REC_Recurso,PLA_Zona " +
					"WHERE (IDTipoRecurso=-44) and REC_Recurso.IDZona=PLA_Zona.ID";
			}
			else
			{
				PGCBSQL.VistaSQL = "SELECT REC_Recurso.ID IDRecurso,REC_Recurso.Descripcion DescRecurso,PLA_Zona.Nombre NombreZona " +
						 "FROM REC_Recurso,PLA_Zona " +
						 "WHERE (IDTipoRecurso=-5 OR IDTipoRecurso=-26) and REC_Recurso.IDZona=PLA_Zona.ID";
			}
			PGCBSQL.CamposBusqueda.Add(new PGNucleo.Clases.Areas.PGBuscador.PGCampoBusqueda_Cadena("NombreZona", Properties.Resources.FServicio_Telefonia_Habitacion));
			PGCBSQL.CamposBusqueda.Add(new PGNucleo.Clases.Areas.PGBuscador.PGCampoBusqueda_Cadena("DescRecurso", Properties.Resources.FServicio_Telefonia_Terminal));
			PGCBSQL.CamposResultado.Add(new PGNucleo.Clases.Areas.PGBuscador.PGCampoResultado("IDRecurso", "IDRecurso", false));
			PGCBSQL.CamposResultado.Add(new PGNucleo.Clases.Areas.PGBuscador.PGCampoResultado("NombreZona", Properties.Resources.FServicio_Telefonia_Habitacion, true));
			PGCBSQL.CamposResultado.Add(new PGNucleo.Clases.Areas.PGBuscador.PGCampoResultado("DescRecurso", Properties.Resources.FServicio_Telefonia_Terminal, true));
			PGCBSQL.CampoID = "IDRecurso";
			PGCBSQL.BusquedaGlobalActiva = true;
			PGCBSQL.BusquedaPorCamposVisible = true;
			List<DataRow> filas = PGNucleo.PGBuscador.BuscarDataRowsModal(PGCBSQL);
			// The list is cleared before the results are added, so each search replaces the
			// previous choice. Each item shows the description and carries the resource id.
			this._LBTerminales.Items.Clear();
			foreach (DataRow fila in filas)
			{
				this._LBTerminales.Items.Add(new ParCombo(fila["DescRecurso"].ToString(), (int)fila["IDRecurso"]));
			}
		}

		/// <summary>
		/// With all terminals selected, the tab chooses the resource type: -44 on the IP tab, -5 on
		/// the others. The selected list is sent id by id, without checking type or existence.
		/// </summary>
		private void BActualizarFW_Click_1(object sender, EventArgs e)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			using (BDDataContext ODC = new BD.BDDataContext())
			{
				if (!this._RBTodas.Checked && !this._RBHabitacion.Checked)
				{
					PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
					return;
				}
				else if (this._RBTodas.Checked)
				{
					if (this._TCParams.SelectedPage == this._TabIP)
					{
						#region Modelo IP
						foreach (REC_Recurso terminal in ODC.REC_Recursos.Where(x => x.IDTipoRecurso == -44))
						{
							sT.ControlLineas.ActualizarFirmware(terminal.ID);
						}
						#endregion
					}
					else
					{
						foreach (REC_Recurso terminal in ODC.REC_Recursos.Where(x => x.IDTipoRecurso == -5))
						{
							sT.ControlLineas.ActualizarFirmware(terminal.ID);
						}
					}
				}
				else
				{
					if (this._LBTerminales.Items.Count == 0)
					{
						PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
						return;
					}
					foreach (ParCombo pr in this._LBTerminales.Items.Cast<ParCombo>())
					{
						int IDTerminal = (int)pr.Valor;
						sT.ControlLineas.ActualizarFirmware(IDTerminal);
					}
				}
			}
		}

		/// <summary>
		/// Stops the SIP timer. The next Load starts it again if it is stopped.
		/// </summary>
		public void FinVentana()
		{
			this._TActualizaSIP.Stop();
		}

		/// <summary>
		/// Synchronises _DGTeleprogs with a ToList snapshot of Teleprogramaciones in two passes.
		/// First it adds or updates rows matched by Tag reference, then it removes rows whose Tag
		/// is no longer in the snapshot. Layout and painting are suspended meanwhile, and
		/// exceptions are swallowed.
		/// </summary>
		private void UpdateInvoke()
		{

			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			try
			{
				if (sT.ControlLineas != null)
				{
					this._DGTeleprogs.SuspendLayout();
					this.SuspendPaint();
					List<ATControlLineas.Teleprogramacion> lstActual = sT.ControlLineas.Teleprogramaciones.ToList();
					//Primero generamos las que no estan en la lista o estan modificadas
					foreach (ATControlLineas.Teleprogramacion tp in lstActual)
					{
						DataGridViewRow row = null;
						foreach (DataGridViewRow r in this._DGTeleprogs.Rows)
						{
							if (r.Tag == tp)
							{
								row = r;
								break;
							}
						}
						if (row == null)
						{
							row = new DataGridViewRow();
							// The row is fetched back from the grid by the returned index, and Tag
							// and cells are set on that instance.
							int k = this._DGTeleprogs.Rows.Add(row);
							row = this._DGTeleprogs.Rows[k];
							row.Tag = tp;
						}
						row.Cells[0].Value = tp.Extension;
						// Firmware jobs show fixed text. Other jobs are converted by
						// ConvertirTextoParametroTeleprog.
						if (tp.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.FIRMWARE)
						{
							row.Cells[1].Value = "ACT FIRMWARE";
						}
						else
						{
							row.Cells[1].Value = ATControlLineas.ConvertirTextoParametroTeleprog(tp);
						}
						row.Cells[2].Value = tp.Estado.ToString();
					}
					// Rows to delete are gathered first, because removing rows while enumerating
					// Rows would change the collection under the loop.
					List<DataGridViewRow> lstBorrar = new List<DataGridViewRow>();
					//Y ahora eliminamos de la tabla las que ya no estan en la lista
					foreach (DataGridViewRow r in this._DGTeleprogs.Rows)
					{
						ATControlLineas.Teleprogramacion tp = null;
						foreach (ATControlLineas.Teleprogramacion tp1 in lstActual)
						{
							if (r.Tag == tp1)
							{
								tp = tp1; break;
							}
						}
						if (tp == null)
						{//No se ha encontrado esta planificacion se elimina
							lstBorrar.Add(r);
						}
					}
					foreach (DataGridViewRow r in lstBorrar)
					{
						this._DGTeleprogs.Rows.Remove(r);
					}
					this._DGTeleprogs.ResumeLayout(true);
					this.ResumePaint();
				}
			}
			catch
			{
			}
		}
		private void _BActualizar_Click(object sender, EventArgs e)
		{
			// Invoke runs UpdateInvoke on the window's UI thread and waits for it to finish.
			this.Invoke(new Action(this.UpdateInvoke));
		}
		/// <summary>
		/// Device firmware update: all type -5 resources get argument 2, selected list items get
		/// argument 1. An empty list sends nothing.
		/// </summary>
		private void kryptonButton1_Click_1(object sender, EventArgs e)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			using (BDDataContext ODC = new BD.BDDataContext())
			{
				if (!this._RBTodas.Checked && !this._RBHabitacion.Checked)
				{
					PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
					return;
				}
				else if (this._RBTodas.Checked)
				{
					foreach (REC_Recurso terminal in ODC.REC_Recursos.Where(x => x.IDTipoRecurso == -5))
					{
						sT.ControlLineas.ActualizarFirmwareDispositivo(terminal.ID, 2);
					}
				}
				else
				{
					foreach (ParCombo pr in this._LBTerminales.Items.Cast<ParCombo>())
					{
						int IDTerminal = (int)pr.Valor;
						sT.ControlLineas.ActualizarFirmwareDispositivo(IDTerminal, 1);
					}
				}
			}
		}

		/// <summary>
		/// Sends read requests (TeleLeer) only when the Fenbenia tab is selected. With all
		/// terminals, only Fenbenia_Telefono is targeted; from the list, Fenbenia_Telefono or
		/// Fenbenia_Radio. Each request passes the terminal id, the combo parameter and 0.
		/// </summary>
		private void kryptonButton2_Click(object sender, EventArgs e)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			using (BDDataContext ODC = new BD.BDDataContext())
			{
				_GCParamsVelbevel.LeerDatosDeControles();
				_GCParamsFenbenia.LeerDatosDeControles();
				if (!_RBTodas.Checked && !_RBHabitacion.Checked)
				{
					PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
					return;
				}
				else if (this._RBTodas.Checked)
				{
					foreach (REC_Recurso terminal in ODC.REC_Recursos.Where(x => x.IDTipoRecurso == -5))//Terminal principal (minibases o SNT260)
					{
						ConfiguracionRecursoXML config = ExtensionBD.LeerConfiguracion(terminal);
						Terminal terminalDescripcion = config as Terminal;
						if (_TCParams.SelectedPage == this._TabNex && terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.Fenbenia_Telefono)
						{
							if (_TeleprogNex.Parametro == (int)Protocolo.ParametroTeleprog.TELEFONO)
							{
								if (string.IsNullOrEmpty(_TeleprogNex.Valor))
								{
									_TeleprogNex.Valor = terminalDescripcion.Telefono;
								}
							}
							sT.ControlLineas.TeleLeer(terminal.ID, _TeleprogNex.Parametro, 0);
						}
					}
				}
				else
				{
					if (this._LBTerminales.Items.Count == 0)
					{
						PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
						return;
					}
					foreach (ParCombo pr in this._LBTerminales.Items.Cast<ParCombo>())
					{
						int IDTerminal = (int)pr.Valor;
						REC_Recurso terminal = ODC.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
						if (terminal != null)
						{
							Terminal terminalDescripcion = ExtensionBD.LeerConfiguracion(terminal) as Terminal;
							if (terminalDescripcion != null)
							{
								if (_TCParams.SelectedPage == _TabNex)
								{
									if (terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.Fenbenia_Telefono || terminalDescripcion.TipoTerminal == Terminal.TipoModeloTerminal.Fenbenia_Radio)
									{
										if (_TeleprogNex.Parametro == (int)Protocolo.ParametroTeleprog.TELEFONO)
										{
											if (string.IsNullOrEmpty(_TeleprogNex.Valor))
											{
												if (string.IsNullOrEmpty(_TeleprogNex.Valor))
												{
													_TeleprogNex.Valor = terminalDescripcion.Telefono;
												}
											}
										}
										sT.ControlLineas.TeleLeer(terminal.ID, _TeleprogNex.Parametro, 0);
									}
								}
							}
						}
					}
				}
			}
		}

		private void _BCargarxcfg_Click_2(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// The target choice is checked before the file dialog opens. The empty-list check runs
		/// only after a file is chosen.
		/// </summary>
		private void _Botonxcfg_Click(object sender, EventArgs e)
		{
			if (!_RBTodas.Checked && !_RBHabitacion.Checked)
			{
				PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
				return;
			}
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Configuraciones terminal (*.xcfg)|*.xcfg";
			using (openFileDialog)
			{
				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					using (BDDataContext ODC = new BD.BDDataContext())
					{
						Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
						ListaParams parametrosFichero;
						try
						{
							// If the file cannot be read as a parameter list, an empty list is
							// used, so the event is still sent with no parameters.
							parametrosFichero = (ListaParams)PGObjetoSerializableXML.DeserializarFichero(typeof(ListaParams), openFileDialog.FileName);
						}
						catch
						{
							parametrosFichero = new ListaParams();
						}
						// One TeleprogramarParametros instance serves all targets. Only IDTerminal
						// is reassigned before each EnviarEvento.
						TeleprogramarParametros t = new TeleprogramarParametros();
						t.ListaParametros = new List<TeleprogramarParametros.ParametroTeleprogramacion>();
						foreach (Protocolo.Configuracion.ParConfig p in parametrosFichero)
						{
							TeleprogramarParametros.ParametroTeleprogramacion p1 = new TeleprogramarParametros.ParametroTeleprogramacion();
							p1.IDParametro = p.IDParametro;
							p1.Valor = p.Valor;
							t.ListaParametros.Add(p1);
						}
						if (_RBTodas.Checked)
						{
							foreach (REC_Recurso terminal in ODC.REC_Recursos.Where(x => x.IDTipoRecurso == -5))
							{
								t.IDTerminal = terminal.ID;
								sT.Servidor.EnviarEvento(sT, t);
							}
						}
						else
						{
							if (this._LBTerminales.Items.Count == 0)
							{
								PGMessageBox.Informar(Properties.Resources.FServicio_Telefonia_DebeSeleccionarQueHabitacionesSeDeseaTeleprogramar, Properties.Resources.FServicio_Telefonia_Aviso);
								return;
							}
							foreach (ParCombo pr in this._LBTerminales.Items.Cast<ParCombo>())
							{
								int IDTerminal = (int)pr.Valor;
								REC_Recurso terminal = ODC.REC_Recursos.FirstOrDefault(x => x.ID == IDTerminal);
								if (terminal != null)
								{
									t.IDTerminal = terminal.ID;
									sT.Servidor.EnviarEvento(sT, t);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For a given id, finds the service's IP line and searches the rows for a matching int
		/// Tag. A new row is appended if none matches, then all five cells are set. An unknown id
		/// changes nothing, and exceptions are swallowed.
		/// </summary>
		internal void ActualizarEstadoIP(int? idLinea)
		{
			Servicio_Telefonia sT = this.Servicio as Servicio_Telefonia;
			try
			{
				if (sT.ControlLineas != null)
				{
					// A null id (RehacerTablaIP's event, a refresh of the window) rebuilds the
					// table from the service's IP lines; otherwise rows are updated one at a time.
					if (idLinea == null)
					{
						_RehacerTablaIP = false;
						LVEstadoIP.Rows.Clear();
						// Iterates a snapshot and calls this method once per line id to fill the
						// cleared table.
						foreach (IP.LineaFenbeniaIP l in sT.ControlLineas.LineasIP.ToList())
							ActualizarEstadoIP(l.ID);
					}
					if (idLinea != null)
					{
						IP.LineaFenbeniaIP ns = sT.ControlLineas.LineasIP.FirstOrDefault(x => x.ID == idLinea);
						if (ns != null)
						{
							bool buscaridtabla = false;
							int fila = 0;
							// Buscamos si existe en la tabla
							for (fila = 0; fila < LVEstadoIP.Rows.Count; fila++)
							{
								if (ns.ID == (int)LVEstadoIP.Rows[fila].Tag)
								{
									buscaridtabla = true;
									break;
								}
							}
							if (!buscaridtabla) // Si no lo ha encontrado, lo añadimos
							{
								fila = LVEstadoIP.Rows.Add();
							}
							//Si lo ha encontrado lo actualiza, si no lo añade y lo actualiza
							LVEstadoIP.Rows[fila].Tag = ns.ID;
							LVEstadoIP.Rows[fila].Cells[0].Value = ns.Extension;
							LVEstadoIP.Rows[fila].Cells[1].Value = ns.IP;
							LVEstadoIP.Rows[fila].Cells[2].Value = ns.Mac;
							LVEstadoIP.Rows[fila].Cells[3].Value = ns.TextoEstadoConectado;
							LVEstadoIP.Rows[fila].Cells[4].Value = ns.TextoEstadoDescarga;
						}
					}

				}
			}
			catch
			{
			}

		}

		bool _RehacerTablaIP;
		/// <summary>
		/// Only sets the flag; it does not touch the table.
		/// </summary>
		public void RehacerTablaIP()
		{
			this._RehacerTablaIP = true;
		}
		private void _RBHabitacion_CheckedChanged(object sender, EventArgs e)
		{
			this._BSelTerminales.Enabled = true;
			this._LBTerminales.Enabled = true;
		}
		/// <summary>
		/// Choosing all terminals also empties the selected list, so switching back to a selection
		/// starts from nothing.
		/// </summary>
		private void _RBTodas_CheckedChanged(object sender, EventArgs e)
		{
			this._BSelTerminales.Enabled = false;
			this._LBTerminales.Items.Clear();
			this._LBTerminales.Enabled = false;
		}

		/// <summary>
		/// The xcfg button is enabled only while the Fenbenia tab is selected; Load sets its first
		/// state.
		/// </summary>
		private void _TCParams_SelectedPageChanged(object sender, EventArgs e)
		{
			if ((sender as KryptonNavigator).SelectedPage == this._TabNex)
			{
				this._Botonxcfg.Enabled = true;
			}
			else
			{
				this._Botonxcfg.Enabled = false;
			}
		}
	}
}
