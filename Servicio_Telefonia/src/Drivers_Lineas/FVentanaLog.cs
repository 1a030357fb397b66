/*
 * Shows a live log for one line. Callers set Extension, which titles the window and names the log
 * file, and push call and line state through the write-only properties. Log appends text on the UI
 * thread and, while the checkbox is ticked, also appends it with a timestamp to
 * Log\Linea_<extension>.txt. Ticking the box creates the Log folder and writes a start marker.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Servicio_Telefonia.Drivers_Lineas
{
    public partial class FVentanaLog : ComponentFactory.Krypton.Toolkit.KryptonForm
    {        
        string _Extension;

        public string Extension
        {
            get { return _Extension; }
            set
            {
                _Extension = value;
                this.Text = Properties.Resources.FVentanaLog_Linea + " " + _Extension.ToString();
            }
        }

        public string EstadoLlamada
        {
            set { _LLlamada.Text = value; }
        }

        public string EstadoLinea
        {
            set { _LLinea.Text = value; }
        }

        public FVentanaLog()
        {
            InitializeComponent();
            _ELog.Text = "";
        }

        internal void Log(string texto)
        {
            // Invoke blocks the calling thread until the UI thread runs the append; moving the
            // caret to the end and calling ScrollToCaret keeps the newest line in view.
            this.Invoke(new Action(() =>
            {
                _ELog.AppendText(texto + "\r\n");
                _ELog.SelectionStart = _ELog.Text.Length;
                _ELog.ScrollToCaret();
            }));

            if (_CBRegistrar.Checked)
            {
                try
                {
                    // The file is reopened in append mode for each entry, so it grows across
                    // sessions; any IO failure is swallowed and the entry is lost from the file
                    // only, not from the window.
                    using (StreamWriter sw = new StreamWriter("Log\\Linea_" + Extension + ".txt", true))
                    {
                        try
                        {                            
                            // The stamp holds only minutes, seconds and milliseconds, e.g.
                            // 07.42.315, so entries made an hour apart get the same stamp.
                            sw.WriteLine(DateTime.Now.ToString("mm.ss.fff") + " " + texto);
                        }
                        catch { } // Si no se puede escribir, no pasa nada
                    }
                }
                catch { } // Si no se puede guardar el log, no pasa nada
            }
        }

        private void _CBRegistrar_CheckedChanged(object sender, EventArgs e)
        {
            if (_CBRegistrar.Checked)
            {
                // The path is relative to the process's current directory; Log never creates the
                // folder, so its file writes depend on this step having run.
                if (!System.IO.Directory.Exists("Log"))
                    System.IO.Directory.CreateDirectory("Log");

                try
                {
                    using (StreamWriter sw = new StreamWriter("Log\\Linea_" + Extension + ".txt", true))
                    {
                        try
                        {
                            sw.WriteLine(DateTime.Now.ToString() + " ----- INICIO LOG -----");
                        }
                        catch { } // Si no se puede escribir, no pasa nada
                    }
                }
                catch { } // Si no se puede crear el fichero no pasa nada
            }
        }
    }
}
