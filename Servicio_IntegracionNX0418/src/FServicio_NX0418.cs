/*
 * Shows the service's state in a window, with a rolling event log in _GridLog and one row per
 * registered console in _GridClientes. SetEvento appends a timestamped row and first drops the
 * oldest rows, so the log never exceeds _NumMaximoEventos entries. OnActualizarControles keeps the
 * service it is given, removes grid rows whose ID is no longer among its registered consoles, then
 * refreshes each console through ActualizarEstadoConsola. ActualizarEstadoConsola uses GetRowByID
 * to find the row whose ID text matches, or adds a new row when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PGNucleo;
using static PGNucleo.GestorClase;
using BD;
using PAComun;

namespace Servicio_IntegracionNX0418
{
    public partial class FServicio_NX0418 : PGVentanaServicio
    {
        private Servicio_IntegracionNX0418 _Servicio;
        /// <summary>
        /// Cap on log rows: with 500 rows present, the next event removes row 0 before adding, so
        /// the count stays at 500.
        /// </summary>
        private int _NumMaximoEventos = 500;

        public FServicio_NX0418()
            : base()
        {
            InitializeComponent();
        }

        public void SetEvento(string consola, string texto)
        {
            // Callers are serialized on this form instance, so trimming the log and adding the new
            // row happen as one step.
            lock (this)
            {
                while (_NumMaximoEventos <= this._GridLog.Rows.Count)
                {
                    this._GridLog.Rows.RemoveAt(0);
                }
                int NumRow = _GridLog.Rows.Add();
                DataGridViewRow row = _GridLog.Rows[NumRow];
                row.Cells[0].Value = DateTime.Now.ToString();
                row.Cells[1].Value = consola;
                row.Cells[2].Value = texto;
            }
        }

        protected override void OnActualizarControles(PGServicio servicio)
        {
            base.OnActualizarControles(servicio);

            _Servicio = (Servicio_IntegracionNX0418)servicio;

            // Mostrar Consolas
            List<ConsolaNX0418> Consolas = _Servicio.ConsolasRegistradas;

            // The index advances only when a row is kept, because Remove shifts the following rows
            // down into position i.
            for (int i = 0; i < _GridClientes.Rows.Count;)
            {
                DataGridViewRow row = _GridClientes.Rows[i];
                // IDs are compared as text because the cells are filled with
                // consola.ID.ToString().
                if (!Consolas.Select(x => x.ID.ToString()).Contains((string)row.Cells["Col_ID"].Value))
                {
                    _GridClientes.Rows.Remove(row);
                }
                else i++;
            }

            foreach (var consola in Consolas)
            {
                ActualizarEstadoConsola(consola);
            }
        }

        public void ActualizarEstadoConsola(ConsolaNX0418 consola)
        {
            DataGridViewRow row = GetRowByID(consola.ID);
            if (row == null)
            {
                // Rows.Add(1) adds one row and returns its index; the cells are then filled below
                // exactly as for an existing row.
                row = _GridClientes.Rows[_GridClientes.Rows.Add(1)];
            }
            row.Cells["Col_ID"].Value = consola.ID.ToString();
            row.Cells["Col_IP"].Value = consola.IP;
            row.Cells["Col_MAC"].Value = consola.MAC;
            row.Cells["Col_Firmware"].Value = (string.IsNullOrEmpty(consola.Firmware) ? "" : consola.Firmware);
            row.Cells["Col_Estado"].Value = consola.Estado.ToString();
            row.Cells["Col_UltimoMensaje"].Value =
                (!consola.UltimoMensajeRecibido.HasValue ? "" : consola.UltimoMensajeRecibido.Value.ToString());
            row.Cells["Col_Trabajador"].Value = (consola.TrabajadorLogado == null ? "" : (consola.TrabajadorLogado.Nombre));
        }

        private DataGridViewRow GetRowByID(int ID)
        {
            foreach (DataGridViewRow row in _GridClientes.Rows)
            {
                // This is a linear scan that returns the first row whose ID text matches, or null
                // when no row does.
                if ((string)row.Cells["Col_ID"].Value == ID.ToString()) return row;
            }
            return null;
        }
    }
}
