/*
 * Keeps a rolling, timestamped message log in the form's grid. Each call adds one row and drops
 * the oldest row once the cap is reached. The click handler empties the grid.
 */
using System;

using Newtonsoft.Json;

using System.Windows.Forms;
using System.Data.SqlClient;

namespace Servicio_MigracionMIRERIX
{
    public partial class FServicioMigracionMIRERIX : PGNucleo.PGVentanaServicio
    {
        private int _MaxMensajes = 500;

        public FServicioMigracionMIRERIX()
        { 
            InitializeComponent();
            
        }

        public void MensajeLog(string mensaje)
        {
            lock (this)
            {
                DateTime ahora = DateTime.Now;
                String fechaTexto = ahora.ToString("dd.MM.yyyy HH:mm:ss ");
                // At the cap, row 0 is the oldest. With 500 rows, it is removed before adding, so
                // the count stays 500.
                if (this.ListaMensajes.Rows.Count >= this._MaxMensajes)
                {
                    this.ListaMensajes.Rows.RemoveAt(0);
                }
                // Add(1) returns the new row's index. Cells 0 and 1 follow the column order Fecha,
                // Mensaje.
                DataGridViewRow linea = ListaMensajes.Rows[ListaMensajes.Rows.Add(1)];
                linea.Cells[0].Value = fechaTexto;
                linea.Cells[1].Value = mensaje;
            }
         }

        
        private void kryptonButton1_Click(object sender, EventArgs e)
        {
            ListaMensajes.Rows.Clear();
        }

    }
}
