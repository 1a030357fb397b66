/*
 * Base for lines that show their state in a log window, which MostrarEstado creates lazily and
 * which is dropped when disposed. While the window exists, Log and OnCambioEstado push timestamped
 * text and the current call and line state into it; without a window both do nothing beyond the
 * base call. OnIniciar and OnConexion are left empty for derived lines.
 */
using System.Windows.Forms;

namespace Servicio_Telefonia.Drivers_Lineas
{
    /// <summary>
    /// Linea que muestra el estado de la llamada en un formulario de log
    /// </summary>
    public abstract class LineaLogGenerico : ATLinea
    {
        public override bool TieneEstadoExtra
        {
            get { return true; }
        }


        private FVentanaLog _VentanaLog;

        public override void MostrarEstado()
        {
            if (_VentanaLog == null)
            {
                _VentanaLog = new FVentanaLog();
                _VentanaLog.Extension = Extension;
                // Clearing the field on Disposed makes the next MostrarEstado build a new window
                // instead of using a disposed one.
                _VentanaLog.Disposed += new System.EventHandler(_VentanaLog_Disposed);
            }

            if (!_VentanaLog.Visible)
                _VentanaLog.Show();

            // Refreshed on every call, so an already open window also gets the current state.
            _VentanaLog.EstadoLlamada = NombreEstado(Estado);
            _VentanaLog.EstadoLinea = TextoEstado;
        }

        private void _VentanaLog_Disposed(object sender, System.EventArgs e)
        {
            _VentanaLog = null;
        }

        /// <summary>
        /// Graba el texto en la ventana de log
        /// </summary>
        /// <param name="texto"></param>
        protected void Log(string texto, params object[] parametros)
        {
            // Uses string.Format, so texto must hold valid {n} placeholders for parametros; with
            // the window closed nothing is formatted or logged.
            if (_VentanaLog != null)
                _VentanaLog.Log(System.DateTime.Now.ToString("mm.ss.fff") + ": " + string.Format(texto, parametros));
                
        }

        public override void OnCambioEstado()
        {
            base.OnCambioEstado();

            if (_VentanaLog != null)
            {
                _VentanaLog.EstadoLlamada = NombreEstado(Estado);
                _VentanaLog.EstadoLinea = TextoEstado;
                _VentanaLog.Log(string.Format("Cambio Estado. Llamada: {0} Estado: {1}", NombreEstado(Estado), TextoEstado));
            }
        }

        public override void OnIniciar()
        {
        }

        public override void OnConexion(ATLinea linea, bool ip)
        {            
        }        
    }
}
