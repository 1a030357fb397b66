/*
 * Shows the IP configuration service's terminals and its two message logs in three grids of a
 * service window, and can copy new log lines to a file. SetTerminal adds or updates one row per
 * terminal identifier, and EliminarTerminal removes that row. SetMensaje and SetMensajeUDP both go
 * through Anadir, which appends a row and trims the grid to its newest MaxLineas rows. While a
 * tracking deadline is still ahead, Anadir also appends the same values to the log file. The
 * tracking state is a UTC deadline plus an optional list of terminals, and every
 * ActivarSeguimiento call replaces both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PGNucleo;
using PGNucleo.PGVentana;

namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// Window of the IP terminal configuration service: one row per terminal with its state, and the
    /// text and UDP logs. ActivarSeguimiento* copies the log lines (of all terminals, or of some) for a
    /// number of minutes to Log/SeguimientoConfiguracionIP.log beside the program.
    /// </summary>
    public partial class FServicioConfiguracionIP : PGVentanaServicio
    {
        public enum TipoMensaje
        {
            Informacion,
            Atencion,
            Error
        }

        /// <summary>
        /// This is the cap for each log grid. When a new row makes the count 1001, Anadir removes
        /// the oldest row at index 0 until 1000 remain. The terminals grid is never trimmed.
        /// </summary>
        private const int MaxLineas = 1000;
        /// <summary>
        /// The column order must match the value order in MostrarTerminal's SetValues, and
        /// FilaTerminal reads the identifier from cell 0.
        /// </summary>
        private readonly DataGridView _Terminales = Rejilla("Id", "MAC", "Nombre", "Modelo", "Firmware", "IP BD", "IP HW", "Estado", "Fecha");
        private readonly DataGridView _Mensajes = Rejilla("Hora", "Tipo", "Id", "Terminal", "MAC", "Texto");
        private readonly DataGridView _MensajesUDP = Rejilla("Hora", "Tipo", "Id", "Terminal", "MAC", "Sentido", "Mensaje", "Trama");
        /// <summary>
        /// The UTC instant until which Anadir copies lines to file. Its default value lies before
        /// any current time, so tracking stays off until it is activated.
        /// </summary>
        private DateTime _SeguimientoHasta;
        /// <summary>
        /// The terminal ids whose lines are copied; null means every terminal.
        /// </summary>
        private List<int> _SeguimientoTerminales;

        /// <summary>
        /// Registers the categories in the order terminals, messages, UDP messages, which is the
        /// same 0, 1, 2 order that Filas indexes.
        /// </summary>
        public FServicioConfiguracionIP()
        {
            Categorias.Add(new PGCategoriaVentana { Titulo = "Terminales", Panel = PanelCategoria1 });
            Categorias.Add(new PGCategoriaVentana { Titulo = "Mensajes", Panel = PanelCategoria2 });
            Categorias.Add(new PGCategoriaVentana { Titulo = "Mensajes UDP", Panel = PanelCategoria3 });
            PanelCategoria1.Controls.Add(_Terminales);
            PanelCategoria2.Controls.Add(_Mensajes);
            PanelCategoria3.Controls.Add(_MensajesUDP);
        }

        private static DataGridView Rejilla(params string[] columnas)
        {
            // With no new-row placeholder, Rows holds only data rows. FilaTerminal relies on this
            // when it casts cell 0 to int, and so does Filas.
            DataGridView rejilla = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
            foreach (string columna in columnas)
                rejilla.Columns.Add(columna, columna);
            return rejilla;
        }

        /// <summary>The rows, as the cells' texts (for reading the window).</summary>
        public List<string[]> Filas(int categoria)
        {
            // An index outside 0 to 2 throws IndexOutOfRangeException.
            DataGridView rejilla = new[] { _Terminales, _Mensajes, _MensajesUDP }[categoria];
            // Convert.ToString turns a null cell value into an empty string.
            return rejilla.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray()).ToList();
        }

        private DataGridViewRow FilaTerminal(int idTerminal)
        {
            // Searches linearly by the int in the Id cell and returns null when no row has that
            // value.
            return _Terminales.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (int)r.Cells[0].Value == idTerminal);
        }

        public void SetTerminal(TerminalIP terminal)
        {
            // A known identifier reuses its row. Otherwise Rows.Add() creates an empty row, and
            // its returned index is used to fetch that row.
            DataGridViewRow fila = FilaTerminal(terminal.Identificador) ?? _Terminales.Rows[_Terminales.Rows.Add()];
            MostrarTerminal(fila, terminal);
        }

        private static void MostrarTerminal(DataGridViewRow fila, TerminalIP terminal)
        {
            // When the terminal has no active state, both the state text and the date are null, so
            // those cells stay empty.
            DateTime? fecha = terminal.EstadoActivo?.FechaLastActivacion;
            // The state cell keeps the last dot-separated part of the state's ToString without
            // "Estado", so "X.EstadoConectado" becomes "Conectado". The date is converted to local
            // time and formatted yy.MM.dd HH:mm:ss.
            fila.SetValues(terminal.Identificador, terminal.DireccionMAC, terminal.Nombre, terminal.Modelo, terminal.VersionFirmwareHW, terminal.BDDireccionIP,
                terminal.HWDireccionIP, terminal.EstadoActivo?.ToString().Split('.').Last().Replace("Estado", ""), fecha?.ToLocalTime().ToString("yy.MM.dd HH:mm:ss"));
        }

        public void EliminarTerminal(TerminalIP terminal)
        {
            // Removing a terminal that has no row does nothing.
            DataGridViewRow fila = FilaTerminal(terminal.Identificador);
            if (fila != null)
                _Terminales.Rows.Remove(fila);
        }

        public void EliminarTerminales()
        {
            _Terminales.Rows.Clear();
        }

        public void SetMensaje(TipoMensaje tipo, uint idMensaje, int idTerminal, string direccionMAC, string texto)
        {
            // The Id column gets the message id as 8 hex digits, so 255 becomes 000000FF, and the
            // Terminal column gets the terminal id. idTerminal is passed once more, separately, as
            // the filter key for tracking.
            Anadir(_Mensajes, idTerminal, DateTime.Now.ToString("HH:mm:ss.fff"), tipo, idMensaje.ToString("X8"), idTerminal, direccionMAC, texto);
        }

        public void SetMensajeUDP(TipoMensaje tipo, uint idMensaje, int idTerminal, string direccionMAC, bool enviado, string tipoMensaje, string mensaje)
        {
            // The Sentido column shows "Enviado" when enviado is true and "Recibido" otherwise.
            Anadir(_MensajesUDP, idTerminal, DateTime.Now.ToString("HH:mm:ss.fff"), tipo, idMensaje.ToString("X8"), idTerminal, direccionMAC, enviado ? "Enviado" : "Recibido", tipoMensaje, mensaje);
        }

        private void Anadir(DataGridView rejilla, int idTerminal, params object[] valores)
        {
            rejilla.Rows.Add(valores);
            // Trims from the top so the grid keeps the newest MaxLineas lines.
            while (rejilla.Rows.Count > MaxLineas)
                rejilla.Rows.RemoveAt(0);
            // Lines are copied only before the deadline, and when a list is set, only for terminal
            // ids in that list.
            if (DateTime.UtcNow < _SeguimientoHasta && (_SeguimientoTerminales == null || _SeguimientoTerminales.Contains(idTerminal)))
            {
                // The Log folder sits under the program's base directory. CreateDirectory does
                // nothing when the folder already exists.
                string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(carpeta);
                // Writes one line per row with the values joined by tabs in column order, opening
                // and closing the file on each call.
                File.AppendAllText(Path.Combine(carpeta, "SeguimientoConfiguracionIP.log"), string.Join("\t", valores) + Environment.NewLine);
            }
        }

        /// <summary>Copies every log line to file for that many minutes.</summary>
        public void ActivarSeguimientoFichero(int minutos)
        {
            // Passing null tracks every terminal.
            ActivarSeguimientoTerminalFichero(null, minutos);
        }

        /// <summary>Copies the log lines of those terminals (all when null) to file for that many minutes.</summary>
        public void ActivarSeguimientoTerminalFichero(List<int> idTerminales, int minutos)
        {
            // Each call replaces the previous list and deadline. A minutos of 0 or less sets a
            // deadline already past, which stops tracking.
            _SeguimientoTerminales = idTerminales;
            _SeguimientoHasta = DateTime.UtcNow.AddMinutes(minutos);
        }
    }
}
