/*
 * Keeps a rolling log of timestamped events and a grid of consoles keyed by ID. SetEvento appends
 * to the event grid and drops the oldest rows once _NumMaximoEventos (255, set in the designer
 * part) is reached. The console methods all find rows through GetRowByID. Insert and both update
 * methods create a missing row before writing their cell, so an update can arrive before the
 * insert.
 */
using PAComun.ServicioAlarmas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace Servicio_IntegracionConsola
{
    public partial class FServicioConsola : PGNucleo.PGVentanaServicio
    {
        public FServicioConsola()
        {
            this.InitializeComponent();
        }

        #region SetEvento

        /// <summary>
        /// Agrega un evento en el visualizador
        /// </summary>
        /// <param name="texto">Texto del evento</param>
        public void SetEvento(string texto)
        {
            lock (this)
            {
                // Oldest rows are removed first until the count is below the cap, so with 255 rows
                // one is dropped before adding and the grid never exceeds 255.
                while (_NumMaximoEventos <= this._ListaEventos.Rows.Count)
                    this._ListaEventos.Rows.RemoveAt(0);

                int index = this._ListaEventos.Rows.Add();
                DataGridViewRow fila = this._ListaEventos.Rows[index];

                // The first cell holds the current local time as text, and the second holds the
                // message.
                fila.Cells[0].Value = System.DateTime.Now.ToString();
                fila.Cells[1].Value = texto;
            }
        }        
        #endregion

        #region Operaciones de grid



        private DataGridViewRow GetRowByID(int ID)
        {

            DataGridViewRow ret = null;
            foreach (DataGridViewRow item in this._GridConsolas.Rows)
            {
                // The ID cell stores text, so it is compared with ID.ToString(), and the first
                // match wins.
                if ((string)item.Cells[this.IDConsola.Name].Value == ID.ToString())
                {
                    ret = item;
                    break;
                }
            }
            return ret;
        }



        public void InsertarConsola(int ID, string IP)
        {


            DataGridViewRow row = this.GetRowByID(ID);

            if (row == null)
            {
                int index = this._GridConsolas.Rows.Add(1);
                row = this._GridConsolas.Rows[index];
                row.Cells[this.IDConsola.Name].Value = ID.ToString();
                // Only new rows start as DESCONECTADO; an existing row keeps its state and gets
                // only its IP updated.
                row.Cells[this.Estado.Name].Value = "DESCONECTADO";

            }
            row.Cells[this.IP.Name].Value = IP;

        }


        public void ActualizarEstadoConsola(int ID, string estado)
        {
            DataGridViewRow row = this.GetRowByID(ID);

            if (row == null)
            {
                // A row created here has no IP or Login until later calls set them.
                int index = this._GridConsolas.Rows.Add(1);
                row = this._GridConsolas.Rows[index];
                row.Cells[this.IDConsola.Name].Value = ID.ToString();
            }
            row.Cells[this.Estado.Name].Value = estado;



        }

        public void ActualizarLoginConsola(int ID, string login)
        {
            DataGridViewRow row = this.GetRowByID(ID);

            if (row == null)
            {
                int index = this._GridConsolas.Rows.Add(1);
                row = this._GridConsolas.Rows[index];
                row.Cells[this.IDConsola.Name].Value = ID.ToString();
            }
            row.Cells[this.Login.Name].Value = login;

        }


        public void EliminarConsola(int ID)
        {

            DataGridViewRow row = this.GetRowByID(ID);
            // IDs with no row are ignored.
            if (row != null)
                this._GridConsolas.Rows.Remove(row);

        }
        #endregion
    }
}
