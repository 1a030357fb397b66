/*
 * Keeps two grids on the service window current: a device table with one row per device id, stored
 * in each row's Tag, and a rolling message log. SetDeviceInfo inserts or refreshes a device row,
 * DeleteDevice removes it, and SetDeviceLastComm only changes a row that already exists. SetEvent
 * adds a coloured log row, trims the oldest rows and follows the newest entry when the user was
 * already at the bottom. A right-click on a log row opens a menu that clears the log or switches
 * DEBUG messages on or off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PGNucleo;
using PAComun;

using System.Security.Cryptography;
using ComponentFactory.Krypton.Toolkit;


namespace Servicio_IntegracionZKTecoProfaceX
{
   public partial class FServicio_IntegracionZKTecoProfaceX : PGVentanaServicio
    {
      public enum TipoMensajeLog
        {
            DEBUG,
            INFO,
            ATENCION,
            ERROR
        }

        /// <summary>
        /// Limit on log rows. SetEvent removes rows from the top before each add, so the grid never
        /// holds more than this.
        /// </summary>
        int MAX_EVENTS = 100;

        /// <summary>
        /// Starts false, so DEBUG messages are discarded until the context menu turns them on
        /// through IgnorarMensajesDebug.
        /// </summary>
        bool ShowDebugMessages = false;
        KryptonContextMenu _Menu = new KryptonContextMenu();
        private readonly string DATEFORMAT = "dd.MM.yyyy HH:mm:ss";

        public FServicio_IntegracionZKTecoProfaceX()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Removes the first row whose Tag equals id. An unknown id leaves the grid unchanged.
        /// </summary>
        public void DeleteDevice(int id)
        {
            lock(this)
            {
                foreach (DataGridViewRow row in _DGVDevice.Rows)
                {
                    if ((int)row.Tag == id)
                   {
                        _DGVDevice.Rows.Remove(row);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the row tagged with id, or appends one, then overwrites every column. The
        /// last-update cell gets the current local time.
        /// </summary>
        public void SetDeviceInfo(int id, string serialNumber, string direccionMAC, string direccionIP, string fw, string status)
        {
            lock (this)
            {
                DateTime dt = DateTime.Now;
                string now = dt.ToString(DATEFORMAT);

                int PosRow = -1;

                foreach (DataGridViewRow row in _DGVDevice.Rows)
                {
                    if ((int)row.Tag == id)
                    {
                        PosRow = row.Index;
                        break;
                    }
                }

                // -1 means no row carries this id yet. The Tag set on the new row is what every
                // later lookup by id compares against.
                if (PosRow == -1)
                {
                    PosRow = _DGVDevice.Rows.Add();
                    _DGVDevice.Rows[PosRow].Tag = id;
                }

                DataGridViewRow Fila = _DGVDevice.Rows[PosRow];
                    Fila.Cells[C_Dev_SerialNumber.Name].Value = serialNumber;
                    Fila.Cells[C_Dev_MAC.Name].Value = direccionMAC;
                    Fila.Cells[C_Dev_IP.Name].Value = direccionIP;
                    Fila.Cells[C_Dev_LastUpdate.Name].Value = now;
                    Fila.Cells[C_Dev_Firmware.Name].Value = fw;
                    Fila.Cells[C_Dev_Status.Name].Value = status;
            }
        }

        /// <summary>
        /// Writes the given time, not the current time, into the last-update column. It never
        /// creates a row, so ids not yet passed to SetDeviceInfo are ignored.
        /// </summary>
        public void SetDeviceLastComm(int id, DateTime lastComm)
        {
            string LastComm = lastComm.ToString(DATEFORMAT);

            int PosRow = -1;

            foreach (DataGridViewRow row in _DGVDevice.Rows)
            {
                if ((int)row.Tag == id)
                {
                    PosRow = row.Index;
                    break;
                }
            }

            if (PosRow == -1) return;

            _DGVDevice.Rows[PosRow].Cells[C_Dev_LastUpdate.Name].Value = LastComm;
        }
        /// <summary>
        /// Adds one log row holding the current time, serial number and message. The scroll
        /// position is read before the add so the method can tell whether the user was watching the
        /// newest entries.
        /// </summary>
        public void SetEvent(string serialNumber, string message, FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog tipo)
        {
            // Suppressed DEBUG messages, and messages that are blank after trimming, return before
            // the grid is touched.
            if (!ShowDebugMessages && tipo == TipoMensajeLog.DEBUG) return;
            if(string.IsNullOrEmpty(message.Trim()))return;

            lock(this)
            {
              int FirstDisplayedScrollingRowIndex = _DGVLog.FirstDisplayedScrollingRowIndex;
              int DisplayedRowCount = _DGVLog.DisplayedRowCount(true);
              int TotalRows = _DGVLog.RowCount - 1;
              // Example: the first shown row is 40 with 10 rows on screen, giving 49. With 50
              // rows, TotalRows is also 49, so the bottom was in view.
              int LastVisibleRow = FirstDisplayedScrollingRowIndex + DisplayedRowCount - 1;
              DateTime dt = DateTime.Now;
              string Now = DateTime.Now.ToString(DATEFORMAT);


              // Removes rows until the count drops below MAX_EVENTS. The new row then brings the
              // total to at most MAX_EVENTS.
              while (MAX_EVENTS <= _DGVLog.Rows.Count)
              {
                  _DGVLog.Rows.RemoveAt(0);
              }
              
              int IdRow = _DGVLog.Rows.Add();
              DataGridViewRow Row = _DGVLog.Rows[IdRow];
              Row.Cells[C_Log_Date.Name].Value = Now;
              Row.Cells[C_Log_SerialNumber.Name].Value = serialNumber;
              Row.Cells[C_Log_Message.Name].Value = message;

              // DEBUG shows grey text on white and INFO black on white. ATENCION uses a light
              // green background and ERROR a light red one.
              switch (tipo)
              {
                    case TipoMensajeLog.DEBUG:
                      Row.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                      Row.DefaultCellStyle.ForeColor = Color.FromArgb(150, 150, 150);
                      break;
                    case TipoMensajeLog.INFO:
                      Row.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                      Row.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                      break;
                    case TipoMensajeLog.ATENCION:
                      Row.DefaultCellStyle.BackColor = Color.FromArgb(200, 255, 200);
                      Row.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                      break;
                    case TipoMensajeLog.ERROR:
                      Row.DefaultCellStyle.BackColor = Color.FromArgb(255, 200, 200);
                      Row.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                      break;
              }

              // The view moves down one row only if the bottom was visible, which keeps the new
              // entry on screen. A user scrolled back to older rows keeps their place.
              if (LastVisibleRow == TotalRows)
              {
                  _DGVLog.FirstDisplayedScrollingRowIndex = FirstDisplayedScrollingRowIndex + 1;
              }
            }
        }

        private void _DGVLog_CellClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the shared menu on every right-click, so the DEBUG item's text always matches
        /// the current ShowDebugMessages value.
        /// </summary>
        private void _DGVLog_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // Header clicks give a negative row index and open no menu.
                if(e.RowIndex < 0)return;

                KryptonContextMenuItems Items = new KryptonContextMenuItems();

                // Clearing first stops items from earlier clicks piling up in the reused menu.
                _Menu.Items.Clear();
                _Menu.Items.Add(Items);

                KryptonContextMenuItem Item = PGUtilidades.CrearMenuItem("Limpiar ventana de Log", "Elimina todas las entradas de la ventana de log", PGNucleo.Properties.Resources.BotonEliminar, null, ItemLimpiarLog);
                Items.Items.Add(Item);

                Items.Items.Add(new KryptonContextMenuSeparator());

                string Text = "Mostrar mensajes de DEBUG";
                string Description = "Muestra en la ventana los mensajes de DEBUG";

                if (ShowDebugMessages == true)
                {
                    Text = "Ignorar mensajes de DEBUG";
                    Description = "Deja de mostrar en la ventana los mensajes de DEBUG";
                }

                Item = PGUtilidades.CrearMenuItem(Text, Description, PGNucleo.Properties.Resources.PGMessageBox_Aviso, null, IgnorarMensajesDebug);
                Items.Items.Add(Item);

                _Menu.Show(this);
            }
        }

        private void ItemLimpiarLog(object sender, EventArgs e)
        {
            _DGVLog.Rows.Clear();
        }
        private void IgnorarMensajesDebug(object sender, EventArgs e)
        {
                ShowDebugMessages = !ShowDebugMessages;
                // The notice is logged as ATENCION rather than DEBUG, so it appears whichever way
                // the setting now stands.
                if (ShowDebugMessages == true) SetEvent("", "A partir de este se volverán a mostrar los mensajes de DEBUG", TipoMensajeLog.ATENCION);
                else SetEvent("", "A partir de este momento no se mostrarán los mensajes de DEBUG", TipoMensajeLog.ATENCION);
        }
    }
}
