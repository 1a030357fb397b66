/*
 * Shows a service's state in two grids: a timestamped event log capped at a fixed size, and a
 * table of connected terminals. OnActualizarControles stores the service, sets the connection
 * label and binds the terminals grid to a newly built DataTable. The Insertar, Actualizar and
 * Eliminar methods then edit that bound table in place, finding rows by their IDRecurso text
 * through GetRowByID. Those methods cast DataSource to DataTable, so a refresh must have bound one
 * first, and each later refresh replaces the rows they added or changed.
 */
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace Servicio_PantallaTactil
{
    public partial class FServicio_PantallaTactil : PGVentanaServicio
    {
        /// <summary>
        /// Service from the last OnActualizarControles call, replaced on every refresh; its
        /// connection flag and terminal list fill the label and grid.
        /// </summary>
        private Servicio_PantallaTactil _Servicio;

        public FServicio_PantallaTactil()
        {
            InitializeComponent();
        }

        /// <summary>
        /// SetEvento removes rows from the top until the count is below this cap, then adds one, so
        /// the log never holds more than this many rows.
        /// </summary>
        private int _NumMaximoEventos = 500;
        public void SetEvento(string texto)
        {
            lock (this)
            {
                // The oldest row is removed first: with 500 rows shown, row 0 is dropped, leaving
                // 499, and the new entry brings the count back to 500. If the log is somehow above
                // the cap, the loop shrinks it too.
                while (this._NumMaximoEventos <= this._ListaEventos.Rows.Count)
                    this._ListaEventos.Rows.RemoveAt(0);

                int row = this._ListaEventos.Rows.Add();
                var r = this._ListaEventos.Rows[row];

                // Cells 0 and 1 are the Fecha and Column1 columns, in the order the designer adds
                // them. The date uses the current culture's default format.
                r.Cells[0].Value = DateTime.Now.ToString();
                r.Cells[1].Value = texto;
            }
        }

        protected override void OnActualizarControles(PGServicio servicio)
        {
            base.OnActualizarControles(servicio);

            this._Servicio = (Servicio_PantallaTactil)servicio;

            if (this._Servicio.ClienteConectado)
                this.LEstado.Text = "Conectado";
            else
                this.LEstado.Text = "Desconectado";

            // DataColumn defaults to the string type, so every value here is stored as text,
            // including the numeric ID. GetRowByID depends on this when it compares the cell with
            // ID.ToString().
            DataTable dataTable = new DataTable();


            DataColumn column1 = new DataColumn("IDRecurso");
            DataColumn column2 = new DataColumn("Identificador");
            DataColumn column3 = new DataColumn("IP");
            DataColumn column4 = new DataColumn("Zona");
            DataColumn column5 = new DataColumn("Estado");
            DataColumn column6 = new DataColumn("Version");
            DataColumn column7 = new DataColumn("Login");

            column1.Caption = "IDRecurso";
            column2.Caption = "Identificador";
            column3.Caption = "Dirección IP";
            column4.Caption = "Zona";
            column5.Caption = "Estado";
            column6.Caption = "Versión";
            column7.Caption = "Login";

            dataTable.Columns.Add(column1);
            dataTable.Columns.Add(column2);
            dataTable.Columns.Add(column3);
            dataTable.Columns.Add(column4);
            dataTable.Columns.Add(column5);
            dataTable.Columns.Add(column6);
            dataTable.Columns.Add(column7);

            // Only five columns are filled. Version and Login stay empty until
            // ActualizarVersionConsola or ActualizarLoginConsola sets them.
            foreach (var t in this._Servicio.TerminalesConectados)
            {
                DataRow row = dataTable.NewRow();
                row[column1] = t.ID;
                row[column2] = t.IDCama;
                row[column3] = t.IPTerminalAsociado;
                row[column4] = t.Zona;
                row[column5] = t.Estado.ToString();
                dataTable.Rows.Add(row);
            }
            // Binding a new table drops every earlier row, including rows added or edited by the
            // methods below.
            this._GridClientes.DataSource = dataTable;

            
        }

        /// <summary>
        /// Linear scan comparing the IDRecurso cell text of the table bound on refresh with
        /// ID.ToString(). Returns null when there is no match.
        /// </summary>
        DataGridViewRow GetRowByID(int ID)
        {
            foreach (DataGridViewRow row in this._GridClientes.Rows)
            {
                if ((string)row.Cells["IDRecurso"].Value == ID.ToString())
                    return row;
            }
            return null;
        }
        public void InsertarConsola(int ID, string IP)
        {
            var row = this.GetRowByID(ID);

            // For an unknown ID, a table row is added holding only IDRecurso. It is then looked up
            // again through the grid to get its DataGridViewRow, and it starts in the DESCONECTADO
            // state.
            if (row == null)
            {
                ((DataTable)this._GridClientes.DataSource).Rows.Add(ID.ToString());
                row = this.GetRowByID(ID);
                row.Cells["Estado"].Value = "DESCONECTADO";
            }
            row.Cells["IP"].Value = IP;
        }
        public void ActualizarEstadoConsola(int ID, string estado)
        {
            var row = this.GetRowByID(ID);

            // This does the same add-then-find step as InsertarConsola, but sets no default state,
            // so only Estado gets a value.
            if (row == null)
            {
                ((DataTable)this._GridClientes.DataSource).Rows.Add(ID.ToString());
                row = this.GetRowByID(ID);
            }
            row.Cells["Estado"].Value = estado;
        }
        public void ActualizarVersionConsola(int ID, string version)
        {
            var row = this.GetRowByID(ID);

            if (row == null)
            {
                ((DataTable)this._GridClientes.DataSource).Rows.Add(ID.ToString());
                row = this.GetRowByID(ID);
            }
            row.Cells["Version"].Value = version;
        }
        public void ActualizarLoginConsola(int ID, string login)
        {
            var row = this.GetRowByID(ID);

            if (row == null)
            {
                ((DataTable)this._GridClientes.DataSource).Rows.Add(ID.ToString());
                row = this.GetRowByID(ID);
            }
            row.Cells["Login"].Value = login;
        }

        public void EliminarConsola(int ID)
        {
            var row = this.GetRowByID(ID);

            // An unknown ID is ignored.
            if (row != null)
                this._GridClientes.Rows.Remove(row);
        }
    }
}
