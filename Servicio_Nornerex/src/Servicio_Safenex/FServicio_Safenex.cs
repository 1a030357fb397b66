/*
 * A message log window: MensajeLog appends a row with the current time, sender, recipient and text
 * to the read-only grid, first dropping the oldest row once the grid holds _MaxMensajes rows.
 */
using System;
using PGNucleo;
using System.Data.Linq;
using System.Windows.Forms; 
using BD;
using System.Linq.Expressions;
using WebSocketSharp;

using PAComun.Clases;


namespace Servicio_Safenex
{
    public partial class FServicio_Safenex : PGNucleo.PGVentanaServicio
    {

        int _MaxMensajes = 500;

        public FServicio_Safenex()
        {
            InitializeComponent();
        }


        public void MensajeLog(String mensaje , String de, String a)
        {
  

            lock (this)
            {
                DateTime ahora = DateTime.Now;
                String suFecha = ahora.ToString("dd.MM.yyyy HH:mm:ss ");

                // At the limit the first and oldest row is removed before adding, so with 500 rows
                // the grid stays at 500.
                if (ListaMensajes.Rows.Count >= _MaxMensajes)
                {
                    ListaMensajes.Rows.RemoveAt(0);
                }

                // Rows.Add(1) returns the new row's index; cells 0 to 3 follow the column order
                // Fecha, De, A, Mensaje.
                DataGridViewRow fila = ListaMensajes.Rows[ListaMensajes.Rows.Add(1)];
                fila.Cells[0].Value = suFecha;
                fila.Cells[1].Value = de;
                fila.Cells[2].Value = a;
                fila.Cells[3].Value = mensaje;
              
                
              
            }
        }



    }
}
