/*
 * Shows a service's activity in three read-only grids: a log of timestamped messages coloured by
 * severity and capped at a fixed number of rows, a concentrator list and an antenna list. The two
 * loaders fill the device grids from the service's hardware lists and store each resource ID in
 * the row Tag. The per-device setters later find rows by that Tag and silently do nothing when no
 * row matches, so a setter changes nothing until its list has been loaded. Only EscribirMensaje
 * marshals to the UI thread. A context menu on the log grid, added on the first message, toggles
 * the service's HabilitaLogs flag.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Servicio_IntegracionAntenasFEIGLavanderia.Models;

namespace Servicio_IntegracionAntenasFEIGLavanderia
{
    public partial class FServicio_IntegracionAntenasFEIG : PGNucleo.PGVentanaServicio
    {
        /// <summary>
        /// Taken from base.Servicio with an "as" cast, so it is null when that object is not this
        /// service type; both list loaders retry the lookup when it is null.
        /// </summary>
        private Servicio_IntegracionAntenasFEIGLavanderia _Servicio;
        private ContextMenuStrip _contextMenu;
        /// <summary>
        /// Log row cap: with 200 rows present, the oldest rows are removed before each insert, so
        /// the grid never holds more than 200.
        /// </summary>
        private int _NumMaximoSucesos = 200;

        public FServicio_IntegracionAntenasFEIG()
        {
            _Servicio = base.Servicio as Servicio_IntegracionAntenasFEIGLavanderia;
            InitializeComponent();
        }
        public void EscribirMensaje(TipoMensajeLog tipo, string mensaje)
        {
            // Calls from other threads re-enter this method on the UI thread through Invoke, which
            // waits until the row has been added.
            if (InvokeRequired)
                Invoke(new Action<TipoMensajeLog, string>(EscribirMensaje), tipo, mensaje);
            else
            {
                // The toggle menu is attached lazily, so it only appears once at least one message
                // has been written.
                if (_DGVLog.ContextMenuStrip == null) LoadContextMenu();
                lock (this)
                {
                    try
                    {
                        //Para que el autoscroll funcione, debemos calcular si la última fila esta visible.
                        Int32 iPrimeraFilaScroll = _DGVLog.FirstDisplayedScrollingRowIndex;
                        // Counts partially shown rows too. Example: first shown row 10 and 15
                        // shown rows give last visible index 24; with 25 rows (last index 24) the
                        // view follows new rows. Measured before the trim and insert below, so the
                        // test uses the grid as it was before this message.
                        Int32 iNumFilasVisiblesGrid = _DGVLog.DisplayedRowCount(true);
                        Int32 iUltimaFilaGrid = _DGVLog.RowCount - 1;
                        Int32 iUltimaFilaVisible = iPrimeraFilaScroll + iNumFilasVisiblesGrid - 1;

                        //Obtener fecha actual
                        DateTime Timestamp = DateTime.Now;
                        string sTimestamp = Timestamp.ToString("dd.MM.yyyy HH:mm:ss.fff");

                        //Comprobar máximo de mensajes
                        while (_NumMaximoSucesos <= _DGVLog.Rows.Count)
                            _DGVLog.Rows.RemoveAt(0);

                        //Añadir entrada en log
                        int indiceFilaRejilla = _DGVLog.Rows.Add();
                        DataGridViewRow filaRejilla = _DGVLog.Rows[indiceFilaRejilla];
                        // A type not listed here keeps the grid's default row style.
                        switch (tipo)
                        {
                            case TipoMensajeLog.DEBUG:
                                filaRejilla.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                                filaRejilla.DefaultCellStyle.ForeColor = Color.FromArgb(150, 150, 150);
                                break;
                            case TipoMensajeLog.INFO:
                                filaRejilla.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                                filaRejilla.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                                break;
                            case TipoMensajeLog.ATENCION:
                                filaRejilla.DefaultCellStyle.BackColor = Color.FromArgb(200, 255, 200);
                                filaRejilla.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                                break;
                            case TipoMensajeLog.ERROR:
                                filaRejilla.DefaultCellStyle.BackColor = Color.FromArgb(255, 200, 200);
                                filaRejilla.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                                break;
                        }
                        // Cell 0 is the Fecha column and cell 1 is Mensaje, matching the
                        // designer's column order.
                        filaRejilla.Cells[0].Value = sTimestamp;
                        filaRejilla.Cells[1].Value = mensaje;

                        //Deslizar el grid
                        if (iUltimaFilaVisible == iUltimaFilaGrid)
                            _DGVLog.FirstDisplayedScrollingRowIndex = iPrimeraFilaScroll + 1;    //Avanzar la primera fila visible
                    }
                    catch (Exception) { }
                }
            }
        }
        private void OnLogStatus(object sender, EventArgs e)
        {
            _Servicio.HabilitaLogs = !_Servicio.HabilitaLogs;
        }
        private void LoadContextMenu()
        {
            ToolStripMenuItem menu = new ToolStripMenuItem() { Name = "LogToolStripMenuItem" };

            this._contextMenu = new ContextMenuStrip() { Name = "MenuContextual" };
            // The item text is set each time the menu opens, so it always reflects the flag's
            // current value rather than its value when the menu was built.
            this._contextMenu.Opening += new CancelEventHandler(this.OnContextMenuOpening);

            menu.Click += new EventHandler(OnLogStatusClick);
            this._contextMenu.Items.Add(menu);

            _DGVLog.ContextMenuStrip = this._contextMenu;
        }
        private void OnLogStatusClick(object sender, EventArgs e)
        {
            _Servicio.HabilitaLogs = !_Servicio.HabilitaLogs;
        }
        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            // We grab the item 
            ToolStripMenuItem tsmi = (ToolStripMenuItem)_DGVLog.ContextMenuStrip.Items.Find("LogToolStripMenuItem", true).FirstOrDefault();
            // The text names the action a click would take: the disable text while logs are
            // enabled, and the enable text otherwise.
            tsmi.Text = _Servicio.HabilitaLogs ? Resources.DeshabilitarLog : Resources.HabilitarLog;
        }
        public void Concentradores_CargarLista()
        {
            _DGVConcentradores.Rows.Clear();

            if (_Servicio == null)
                _Servicio = base.Servicio as Servicio_IntegracionAntenasFEIGLavanderia;

            // Rows appear in IDRecurso order. Each ConfigRecurso is cast to the concentrator
            // config type. If a cast throws, the exception is caught after Rows.Add, so that row
            // stays with only the cells filled before the failure.
            var concentradores = _Servicio.ListaRecursosHardware_Concentradores.OrderBy(r => r.IDRecurso).ToList();
            foreach (var con in concentradores)
            {
                try
                {
                    DataGridViewRow row = _DGVConcentradores.Rows[_DGVConcentradores.Rows.Add()];
                    row.Tag = con.IDRecurso;
                    row.Cells[_CConID.Name].Value = con.IDRecurso;
                    row.Cells[_CConNumSerie.Name].Value = ((PAComun.ConfiguracionRecursosXML.Concentrador_ID_ISC_LRU1002_EU)con.ConfigRecurso).SerialNumber;
                    row.Cells[_CConDirIP.Name].Value = ((PAComun.ConfiguracionRecursosXML.Concentrador_ID_ISC_LRU1002_EU)con.ConfigRecurso).IPConcentrador;
                    // Every concentrator starts as CONSULTANDO until Concentrador_SetEstado
                    // reports on it.
                    row.Cells[_CConEstado.Name].Value = EstadosDispositivo.CONSULTANDO;
                    row.Cells[_CConUltimaComunicacion.Name].Value = "";
                    row.Cells[_CConObservaciones.Name].Value = "";
                }
                catch (Exception) { }
            }
        }
        public void Antenas_CargarLista()
        {
            _DGVAntenas.Rows.Clear();

            if (_Servicio == null)
                _Servicio = base.Servicio as Servicio_IntegracionAntenasFEIGLavanderia;

            // Antennas are grouped by parent concentrator, then by ID. A null IDRecursoPadre sorts
            // first under LINQ's default nullable comparer, and those rows are shown as
            // NO_INSTALADA with the not-installed message.
            var antenas = _Servicio.ListaRecursosHardware_Antenas.OrderBy(r => r.IDRecursoPadre).ThenBy(r => r.IDRecurso).ToList();
            foreach (var ant in antenas)
            {
                try
                {
                    DataGridViewRow row = _DGVAntenas.Rows[_DGVAntenas.Rows.Add()];
                    row.Tag = ant.IDRecurso;
                    row.Cells[_CAntID.Name].Value = ant.IDRecurso;
                    row.Cells[_CAntIDConcentrador.Name].Value = ant.IDRecursoPadre;
                    row.Cells[_CAntNumConexion.Name].Value = ((PAComun.ConfiguracionRecursosXML.Antena_ABGSystems)ant.ConfigRecurso).ConexionConcentrador;
                    row.Cells[_CAntNumSerie.Name].Value = ant.Recurso.NSerie;
                    row.Cells[_CAntPotencia.Name].Value = ((PAComun.ConfiguracionRecursosXML.Antena_ABGSystems)ant.ConfigRecurso).Power;
                    row.Cells[_CAntEstado.Name].Value = ant.IDRecursoPadre.HasValue ? EstadosDispositivo.IDLE : EstadosDispositivo.NO_INSTALADA;
                    row.Cells[_CAntObservaciones.Name].Value = ant.IDRecursoPadre.HasValue ? "" : Resources.Msj_AntenaNoInstalada;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Linear scan over all rows that returns the index of the first row whose Tag equals
        /// idRecurso, or -1 when none does. The (int) unboxing relies on Tags set by
        /// Concentradores_CargarLista.
        /// </summary>
        private int FilaConcentradorPorIdRecurso(int idRecurso)
        {
            int iFila = -1;
            foreach (DataGridViewRow row in _DGVConcentradores.Rows)
            {
                if ((int)row.Tag == idRecurso)
                {
                    iFila = row.Index;
                    break;
                }
            }

            return iFila;
        }
        /// <summary>
        /// Refreshes only the ID, serial and IP cells. The state, last-communication and
        /// observation cells keep their values.
        /// </summary>
        public void Concentrador_ActualizarInfoConfiguracion(RecursoHardware con)
        {
            int iFila = FilaConcentradorPorIdRecurso(con.IDRecurso);
            if (iFila == -1)
                return;

            _DGVConcentradores.Rows[iFila].Cells[_CConID.Name].Value = con.IDRecurso;
            _DGVConcentradores.Rows[iFila].Cells[_CConNumSerie.Name].Value = ((PAComun.ConfiguracionRecursosXML.Concentrador_ID_ISC_LRU1002_EU)con.ConfigRecurso).SerialNumber;
            _DGVConcentradores.Rows[iFila].Cells[_CConDirIP.Name].Value = ((PAComun.ConfiguracionRecursosXML.Concentrador_ID_ISC_LRU1002_EU)con.ConfigRecurso).IPConcentrador;
        }
        /// <summary>
        /// Reads only the first four entries; an array shorter than four throws
        /// IndexOutOfRangeException, which is not caught here. Example: {true,false,true,true} sets
        /// ERROR with observations formatted from OK, ERROR, OK, OK. If all four are true, the
        /// state is CORRECTO and the observations are cleared.
        /// </summary>
        public void Concentrador_SetEstado(int idRecurso, bool[] estadoAntenas)
        {
            int iFila = FilaConcentradorPorIdRecurso(idRecurso);
            if (iFila == -1)
                return;

            bool bCorrecto = true;
            // One text per antenna slot, at index i-1 for slots 1 to 4, passed in that order to
            // the failure message format.
            string[] estados = new string[4];
            for (int i = 1; i < 5; i++)
            {
                estados[i - 1] = (estadoAntenas[i - 1]) ? Resources.Txt_OK : Resources.Txt_ERROR;
                bCorrecto &= estadoAntenas[i - 1];
            }

            if (bCorrecto)
            {
                _DGVConcentradores.Rows[iFila].Cells[_CConEstado.Name].Value = EstadosDispositivo.CORRECTO;
                Concentrador_SetObservaciones(idRecurso, "");
            }
            else
            {
                _DGVConcentradores.Rows[iFila].Cells[_CConEstado.Name].Value = EstadosDispositivo.ERROR;
                Concentrador_SetObservaciones(idRecurso, string.Format(Resources.Msj_FalloAntenasConcentrador, estados[0], estados[1], estados[2], estados[3]));
            }
        }
        /// <summary>
        /// Stores the DateTime value itself; the grid's default cell formatting decides how it is
        /// displayed.
        /// </summary>
        public void Concentrador_SetUltimaComunicacion(int idRecurso, DateTime timestamp)
        {
            int iFila = FilaConcentradorPorIdRecurso(idRecurso);
            if (iFila == -1)
                return;

            _DGVConcentradores.Rows[iFila].Cells[_CConUltimaComunicacion.Name].Value = timestamp;
        }
        public void Concentrador_SetObservaciones(int idRecurso, string obs)
        {
            int iFila = FilaConcentradorPorIdRecurso(idRecurso);
            if (iFila == -1)
                return;

            _DGVConcentradores.Rows[iFila].Cells[_CConObservaciones.Name].Value = obs;
        }

        /// <summary>
        /// Same Tag scan as for concentrators, applied to the antenna grid with Tags set by
        /// Antenas_CargarLista.
        /// </summary>
        private int FilaAntenaPorIdRecurso(int idRecurso)
        {
            int iFila = -1;
            foreach (DataGridViewRow row in _DGVAntenas.Rows)
            {
                if ((int)row.Tag == idRecurso)
                {
                    iFila = row.Index;
                    break;
                }
            }

            return iFila;
        }
        public void Antena_ActualizarInfoConfiguracion(RecursoHardware ant)
        {

        }
        /// <summary>
        /// Stores the enum value itself in the cell, the same way the loader seeds IDLE or
        /// NO_INSTALADA.
        /// </summary>
        public void Antena_SetEstado(int idRecurso, EstadosDispositivo estado)
        {
            int iFila = FilaAntenaPorIdRecurso(idRecurso);
            if (iFila == -1)
                return;

            _DGVAntenas.Rows[iFila].Cells[_CAntEstado.Name].Value = estado;
        }
        /// <summary>
        /// Overwrites the last-message cell with the given timestamp. Rows not yet loaded are
        /// skipped silently.
        /// </summary>
        public void Antena_SetUltimosMensajes(int idRecurso, DateTime timestamp)
        {
            int iFila = FilaAntenaPorIdRecurso(idRecurso);
            if (iFila == -1)
                return;

            _DGVAntenas.Rows[iFila].Cells[_CAntUltimoMsj.Name].Value = timestamp;
        }
    }
}
