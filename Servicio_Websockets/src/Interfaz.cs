/*
 * Keeps an on-screen log of messages in a four-column grid and lets code on any thread add entries
 * to it. NotificadorInterfaz holds the window and passes each entry through Invoke to MensajeLog,
 * which stamps the time, drops the oldest row at the cap and fills the columns. The button empties
 * the grid.
 */
using PAComun.Clases;
using PGNucleo;
using System;
using System.Windows.Forms;

namespace Servicio_Websockets
{
    public partial class FServicioWebsockets : PGVentanaServicio
    {
        // 2021.06.13 Guardar todos los mensajes que se procesan para poder ver que está pasando
        private int _MaxMensajes = 500;

        public FServicioWebsockets()
        {
            InitializeComponent();
        }

        public void MensajeLog(string mensaje, string de, string a)
        {
            lock (this)
            {
                DateTime fecha = DateTime.Now;
                string sfecha = fecha.ToString("dd.MM.yyyy HH:mm:ss ");
                // At the cap the oldest row goes first, so with 500 rows the 501st message
                // replaces row 0 and the count stays 500.
                if (ListaMensajes.Rows.Count >= _MaxMensajes)
                {
                    ListaMensajes.Rows.RemoveAt(0);
                }
                DataGridViewRow row = ListaMensajes.Rows[ListaMensajes.Rows.Add(1)];
                row.Cells[0].Value = sfecha;
                row.Cells[1].Value = de;
                row.Cells[2].Value = a;
                row.Cells[3].Value = mensaje;
            }
        }

        private void kryptonButton1_Click(object sender, EventArgs e)
        {
            ListaMensajes.Rows.Clear();
        }
    }

    public class NotificadorInterfaz
    {
        public FServicioWebsockets Ventana { get; set; }

        public ConfiguracionWebsockets Config { get; set; }

        public void InsertarMensajeLog(string mensaje, string de, string a)
        {
            if (Ventana == null)
            {
                return;
            }
            // Invoke runs MensajeLog on the window's own thread and blocks the caller until it
            // finishes.
            Ventana.Invoke(new Action(() => Ventana.MensajeLog(mensaje, de, a)));
        }
    }
}
