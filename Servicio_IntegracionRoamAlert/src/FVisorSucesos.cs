/*
 * Shows a scrolling grid of timestamped messages about one tag or one antenna, coloured by message
 * type and capped at a fixed number of rows. Setting TagMostrado or AntenaMostrada relabels the
 * device column and the window title. EscribirMensaje drops the oldest rows, appends the new one
 * and keeps following the end of the log only if it was already in view. A close by the user only
 * hides the form and clears VentanaMostrada, so the same instance can be shown again.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Servicio_IntegracionRoamAlert
{
    public partial class FVisorSucesos : ComponentFactory.Krypton.Toolkit.KryptonForm
	{
        public bool VentanaMostrada { get; set; }
        private uint? _TagMostrado = null;
        /// <summary>
        /// Setting null leaves the header and title as they were; if both properties are set, the
        /// one set last decides the labels. X6 pads to six hex digits, so 0x1A2B shows as 001A2B.
        /// </summary>
        public uint? TagMostrado 
        {
            get { return _TagMostrado; }
            set 
            {
                _TagMostrado = value;
                if (_TagMostrado != null)
                {
                    _DGVLog.Columns[C_Dispositivo.Name].HeaderText = "Tag";
                    this.Text = "Visor de sucesos asociado al tag " + TagMostrado.Value.ToString("X6");
                }
            }
        }
        private uint? _AntenaMostrada = null;
        public uint? AntenaMostrada
        {
            get { return _AntenaMostrada; }
            set
            {
                _AntenaMostrada = value;
                if (_AntenaMostrada != null)
                {
                    _DGVLog.Columns[C_Dispositivo.Name].HeaderText = "Antena";
                    this.Text = "Visor de sucesos asociado a la antena " + AntenaMostrada.Value.ToString("X6");
                }
            }
        }
        /// <summary>
        /// The removal loop runs until fewer than this many rows remain, so after the add the grid
        /// holds at most 200 rows.
        /// </summary>
        private int _NumMaximoSucesos = 200;

        public FVisorSucesos()
        {
            InitializeComponent();
        }

        public void EscribirMensaje(string dispositivo, string mensaje, FServicioRoamAlert.TipoMensajeLog tipo)
        {
            try
            {
                // These values are read before any row is removed or added. Example: first
                // displayed row 10, 15 fully visible rows and 25 rows give last visible index 24,
                // which equals the last row index 24, so the view follows the new message.
                int Anterior = _DGVLog.FirstDisplayedScrollingRowIndex;
                int FilasVisiblesUltimoMensaje = _DGVLog.DisplayedRowCount(true);
                int UltimaFilaUltimoMensaje = _DGVLog.RowCount - 1;
                int PrimeraFilaVisibleUltimoMensaje = Anterior + FilasVisiblesUltimoMensaje - 1;

                //
                // Escribimos la línea en el log
                //
                DateTime Ahora = DateTime.Now;
                string FechaCadena = Ahora.ToString("dd.MM.yyyy HH:mm:ss.fff");

                //
                // Eliminamos mensajes antes de añadir uno nuevo
                //
                while (_NumMaximoSucesos <= _DGVLog.Rows.Count)
                {
                    _DGVLog.Rows.RemoveAt(0);
                }

                //
                // Añadimos el mensaje nuevo
                //
                int Indice = _DGVLog.Rows.Add();
                DataGridViewRow RowMensaje = _DGVLog.Rows[Indice];

                RowMensaje.Cells[C_Fecha.Name].Value = FechaCadena;
                RowMensaje.Cells[C_Dispositivo.Name].Value = dispositivo;
                RowMensaje.Cells[C_Mensaje.Name].Value = mensaje;

                // A type with no case here keeps the grid's default row style.
                switch (tipo)
                {
                    case FServicioRoamAlert.TipoMensajeLog.DEBUG:
                        RowMensaje.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                        RowMensaje.DefaultCellStyle.ForeColor = Color.FromArgb(150, 150, 150);
                        break;
                    case FServicioRoamAlert.TipoMensajeLog.INFO:
                        RowMensaje.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                        RowMensaje.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                        break;
                    case FServicioRoamAlert.TipoMensajeLog.ATENCION:
                        RowMensaje.DefaultCellStyle.BackColor = Color.FromArgb(200, 255, 200);
                        RowMensaje.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                        break;
                    case FServicioRoamAlert.TipoMensajeLog.ERROR:
                        RowMensaje.DefaultCellStyle.BackColor = Color.FromArgb(255, 200, 200);
                        RowMensaje.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                        break;
                }
                //
                // Si antes estaba visible la última fila, la movemos de manera que se vea el último mensaje
                //
                if (PrimeraFilaVisibleUltimoMensaje == UltimaFilaUltimoMensaje)
                {
                    // This shifts the view down one row so the newly added last row comes into
                    // sight.
                    _DGVLog.FirstDisplayedScrollingRowIndex = Anterior + 1;
                }

            }
            catch ( Exception )
            {
                // Ignoramos los errores de escribir el mensaje
            }
        }

        private void FVisorSucesos_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes not started by the user go ahead and close the form normally.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            e.Cancel = true;
            Hide();
            VentanaMostrada = false;
        }
    }
}
