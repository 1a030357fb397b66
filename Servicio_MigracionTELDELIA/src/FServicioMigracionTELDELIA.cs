using PGNucleo;
using System;
using System.Windows.Forms;

namespace Servicio_MigracionTELDELIA
{
    public partial class FServicioMigracionTELDELIA : PGVentanaServicio
    {
        private int _MaxMensajes = 500;

        public FServicioMigracionTELDELIA()
        {
            InitializeComponent();
        }

        public void MensajeLog(string mensaje)
        {
            // Serializes concurrent callers so the trim and the add happen as one step.
            lock (this)
            {
                DateTime ahora = DateTime.Now;
                string fechaTexto = ahora.ToString("dd.MM.yyyy HH:mm:ss ");
                // Drops the oldest row before adding, so the grid never holds more than
                // _MaxMensajes (500) rows.
                if (ListaMensajes.Rows.Count >= _MaxMensajes)
                {
                    ListaMensajes.Rows.RemoveAt(0);
                }
                DataGridViewRow row = ListaMensajes.Rows[ListaMensajes.Rows.Add(1)];
                row.Cells[0].Value = fechaTexto;
                row.Cells[1].Value = mensaje;
            }
        }

        private void kryptonButton1_Click(object sender, EventArgs e)
        {
            ListaMensajes.Rows.Clear();
        }
    }
}
