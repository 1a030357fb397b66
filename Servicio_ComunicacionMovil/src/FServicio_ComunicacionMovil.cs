using System;
using System.Drawing;
using System.Windows.Forms;
using PGNucleo;
using PGNucleo.PGVentana;

namespace Servicio_ComunicacionMovil
{
    /// <summary>
    /// Ventana del servicio de comunicacion móvil
    /// </summary>
    public partial class FServicio_ComunicacionMovil : PGVentanaServicio
    {
        /// <summary>
        /// Máximo número de filas en la tabla de log
        /// </summary>
        private int MAX_FILAS = 200;

        /// <summary>
        /// Constructor de la ventana
        /// </summary>
        public FServicio_ComunicacionMovil()
        {
            // InitializeComponent creates both grids and their columns, so it must run before any
            // of the public methods below are called.
            InitializeComponent();
        }

        /// <summary>
        /// Agrega un nuevo registro en el log
        /// </summary>
        /// <param name="tipo">Tipo de entrada del log (define su color)</param>
        /// <param name="idRecurso">ID del dispositivo</param>
        /// <param name="identificador">Identificador del dispositivo</param>
        /// <param name="nombre">Nombre del dispositivo</param>
        /// <param name="ip">IP del dispositivo</param>
        /// <param name="mensaje">Mensaje a mostrar</param>
        public void NuevaEntradaLog(TipoEntradaLog tipo,
            string idRecurso,
            string identificador,
            string nombre,
            string ip,
            string mensaje)
        {
            // Obtenemos el número de la primera fila completa que se muestra
            int primeraFilaCompleta = _DGVLog.FirstDisplayedScrollingRowIndex;

            // Obtenemos el número de filas completas que se muestran en pantalla
            int numFilasCompletas = _DGVLog.DisplayedRowCount(true);

            // Obtenemos el número de la ultima fila de las que hay en el data grid view
            int UltimaFila = _DGVLog.RowCount - 1;

            // Calculamos el número de la última fila completa que se muestra en pantalla
            int ultimaFilaCompleta = (primeraFilaCompleta + numFilasCompletas) - 1;

            // Creamos una entrada en el log
            DataGridViewRow entrada = _DGVLog.Rows[_DGVLog.Rows.Add()];

            // Actualizamos los valores de la entrada
            entrada.Cells[Col_Fecha.Name].Value = DateTime.Now.ToString("HH:mm:ss.fff");
            // Cells are addressed by the column's Name property rather than by position.
            // Reordering the columns in the designer does not affect these assignments.
            entrada.Cells[Col_IDRecurso.Name].Value = idRecurso;
            entrada.Cells[Col_Identificador.Name].Value = identificador;
            entrada.Cells[Col_Nombre.Name].Value = nombre;
            entrada.Cells[Col_IP.Name].Value = ip;
            entrada.Cells[Col_Mensaje.Name].Value = mensaje;

            // Propiedades de la entrada según el tipo
            switch (tipo)
            {
                // Each type sets both background and text colour. DEBUG uses grey text on white,
                // INFO black on white, ATENCION black on green (200,255,200) and ERROR black on
                // red (255,200,200). There is no default branch, so any other value keeps the
                // grid's default row style.
                case TipoEntradaLog.DEBUG:
                    entrada.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                    entrada.DefaultCellStyle.ForeColor = Color.FromArgb(150, 150, 150);
                    break;
                case TipoEntradaLog.INFO:
                    entrada.DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 255);
                    entrada.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                    break;
                case TipoEntradaLog.ATENCION:
                    entrada.DefaultCellStyle.BackColor = Color.FromArgb(200, 255, 200);
                    entrada.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                    break;
                case TipoEntradaLog.ERROR:
                    entrada.DefaultCellStyle.BackColor = Color.FromArgb(255, 200, 200);
                    entrada.DefaultCellStyle.ForeColor = Color.FromArgb(0, 0, 0);
                    break;
            }

            // Si estamos en el límite de filas
            if (_DGVLog.Rows.Count >= MAX_FILAS)
            {
                // Eliminamos la fila más antigua
                _DGVLog.Rows.RemoveAt(0);
            }

            // Al agregar la nueva entrada, si la última fila estaba entre las visibles
            if (ultimaFilaCompleta == UltimaFila)
            {
                // Hacemos scroll hacia abajo
                _DGVLog.FirstDisplayedScrollingRowIndex = primeraFilaCompleta + 1;
            }
        }

        /// <summary>
        /// Limpia la lista de dispositivos
        /// </summary>
        public void LimpiarLista()
        {
            // Every row is removed, so later events for those IDs are logged as unregistered until
            // NuevoDispositivo adds them again.
            _DGVDispositivos.Rows.Clear();
        }

        /// <summary>
        /// Elimina un dispositivo de la lista de dispositivos
        /// </summary>
        /// <param name="idRecurso">ID del dispositivo a eliminar</param>
        public void EliminarDispositivoPorID(string idRecurso)
        {
            // Buscamos el dispositivo
            int fila = this.BuscarDispositivoPorID(idRecurso);

            // Si lo encontramos
            if (fila != -1)
            {
                // Lo eliminamos
                _DGVDispositivos.Rows.RemoveAt(fila);
            }
        }

        /// <summary>
        /// Busca un dispositivo en la lista de dispositivos por su id recurso
        /// </summary>
        /// <param name="idRecurso">ID del dispositivo a buscar</param>
        public int BuscarDispositivoPorID(string idRecurso)
        {
            // Para cada fila
            foreach (DataGridViewRow fila in _DGVDispositivos.Rows)
            {
                // Si la fila tiene el mismo id
                if (fila.Tag.ToString().Equals(idRecurso) == true)
                {
                    // Lo devolvemos
                    return fila.Index;
                }
            }

            // Si llegamos aquí, no se ha encontrado la fila solicitada
            return -1;
        }

        /// <summary>
        /// Agrega un nuevo dispositivo a la lista
        /// </summary>
        /// <param name="idRecurso">ID del recurso</param>
        /// <param name="identificador">Identificador</param>
        /// <param name="nombre">Nombre</param>
        public void NuevoDispositivo(string idRecurso, string identificador, string nombre)
        {
            // Buscamos el id recuso solicitado
            int fila = this.BuscarDispositivoPorID(idRecurso);
            
            // Si no se ha encontrado
            if (fila == -1)
            {
                // Añadimos una nueva fila a la lista
                int numFila = _DGVDispositivos.Rows.Add();

                // Actualizamos los valores de la fila
                _DGVDispositivos.Rows[numFila].Tag = idRecurso;
                // The row Tag holds the resource ID, and BuscarDispositivoPorID matches rows by
                // calling Tag.ToString(). Every row added to this grid must therefore have a
                // non-null Tag, or any later lookup will throw.
                _DGVDispositivos.Rows[numFila].Cells[C_Disp_IDRecurso.Name].Value = idRecurso;
                // Callers must pass non-null identificador and nombre. Later log calls read these
                // cells with Value.ToString().
                _DGVDispositivos.Rows[numFila].Cells[C_Disp_Identificador.Name].Value = identificador;
                _DGVDispositivos.Rows[numFila].Cells[C_Disp_Nombre.Name].Value = nombre;

                // A new device always starts disconnected, with an empty IP and user. Its
                // identifier and name stay in the row for the whole life of the row.
                _DGVDispositivos.Rows[numFila].Cells[C_Disp_Estado.Name].Value = Properties.Resources.Desconectado;
                // The IP is set to an empty string rather than left null, because the disconnect,
                // login and logout handlers call Value.ToString() on this cell.
                _DGVDispositivos.Rows[numFila].Cells[C_Disp_IP.Name].Value = "";
                _DGVDispositivos.Rows[numFila].Cells[C_Disp_Usuario.Name].Value = "";
            }
        }

        /// <summary>
        /// Se ha conectado un dispositivo
        /// </summary>
        /// <param name="idRecurso">ID recurso</param>
        /// <param name="ip">IP</param>
        public void DispositivoConectado(string idRecurso, string ip)
        {
            // Buscamos el id recuso solicitado
            int fila = this.BuscarDispositivoPorID(idRecurso);

            // Si no ha encontrado el dispositivo
            if (fila == -1)
            {
                // Añadimos un error al log
                NuevaEntradaLog(TipoEntradaLog.ERROR, idRecurso, "", "", "", Properties.Resources.DispositivoNoRegistrado);
                // An unknown device is only logged and no row is created for it. Registration
                // happens solely through NuevoDispositivo.
                return;
            }
            
            // Actualizamos el estado del dispositivo
            _DGVDispositivos.Rows[fila].Cells[C_Disp_Estado.Name].Value = Properties.Resources.CONECTADO;
            // The IP is kept in the row so that later disconnect, login and logout entries can
            // show it in the log.
            _DGVDispositivos.Rows[fila].Cells[C_Disp_IP.Name].Value = ip;
        }
        
        /// <summary>
        /// Se ha detectado el puerto del dispositivo
        /// </summary>
        /// <param name="idRecurso">ID recurso</param>
        /// <param name="sipPort">Puertos SIP</param>
        public void DispositivoPuertoSip(string idRecurso, string sipPort)
        {
            // Buscamos el id recuso solicitado
            int fila = this.BuscarDispositivoPorID(idRecurso);

            // Si no ha encontrado el dispositivo
            if (fila == -1)
            {
                // Unlike the other events, a SIP port for an unregistered device is dropped
                // without any log entry.
                return;
            }
            
            // Actualizamos el puerto sip del dispositivo
            _DGVDispositivos.Rows[fila].Cells[C_Disp_SipPort.Name].Value = sipPort;
        }

        /// <summary>
        /// Se ha desconectado un dispositivo
        /// </summary>
        /// <param name="idRecurso">ID recurso</param>
        public void DispositivoDesconectado(string idRecurso)
        {
            // Buscamos el id recuso solicitado
            int fila = this.BuscarDispositivoPorID(idRecurso);

            // Si no ha encontrado el dispositivo
            if (fila == -1)
            {
                // Añadimos un error al log
                NuevaEntradaLog(TipoEntradaLog.ERROR, idRecurso, "", "", "", Properties.Resources.DesconexionDispositivoNoRegistrado);
                // This returns before any cell is read, because the cell reads below need a valid
                // row index.
                return;
            }

            // Añadimos un error al log
            NuevaEntradaLog(TipoEntradaLog.ERROR, idRecurso,
                _DGVDispositivos.Rows[fila].Cells[C_Disp_Identificador.Name].Value.ToString(), 
                _DGVDispositivos.Rows[fila].Cells[C_Disp_Nombre.Name].Value.ToString(),
                _DGVDispositivos.Rows[fila].Cells[C_Disp_IP.Name].Value.ToString(), 
                Properties.Resources.DetectadaDesconexiónDeCliente);

            // Actualizamos el estado del dispositivo
            _DGVDispositivos.Rows[fila].Cells[C_Disp_Estado.Name].Value = Properties.Resources.Desconectado;
            // State, IP, SIP port and user are cleared to empty strings rather than null, so later
            // ToString() calls on these cells still work. Identifier and name are kept, which lets
            // a reconnection reuse the same row.
            _DGVDispositivos.Rows[fila].Cells[C_Disp_IP.Name].Value = "";
            // The SIP port is cleared here so a stale port is not shown after the next connection,
            // before a new port has been detected.
            _DGVDispositivos.Rows[fila].Cells[C_Disp_SipPort.Name].Value = "";
            // Disconnecting also logs the user out, because this clears the user cell without
            // writing a separate logout entry.
            _DGVDispositivos.Rows[fila].Cells[C_Disp_Usuario.Name].Value = "";
        }

        /// <summary>
        /// Se ha detectado un login
        /// </summary>
        /// <param name="idRecurso">ID recurso</param>
        /// <param name="nombre">Nombre del usuario</param>
        public void DispositivoLogin(string idRecurso, string nombre)
        {
            // Buscamos el id recuso solicitado
            int fila = this.BuscarDispositivoPorID(idRecurso);

            // Si no ha encontrado el dispositivo
            if (fila == -1)
            {
                // Añadimos un error al log
                NuevaEntradaLog(TipoEntradaLog.ERROR, idRecurso, "", "", "", Properties.Resources.LoginDispositivoNoRegistrado);
                // A login for an unknown device is logged as an error, and the user is not stored
                // anywhere.
                return;
            }

            // Actualizamos el usuario del dispositivo
            _DGVDispositivos.Rows[fila].Cells[C_Disp_Usuario.Name].Value = nombre;

            // Añadimos una entrada al log
            NuevaEntradaLog(TipoEntradaLog.ATENCION, idRecurso,
                _DGVDispositivos.Rows[fila].Cells[C_Disp_Identificador.Name].Value.ToString(),
                _DGVDispositivos.Rows[fila].Cells[C_Disp_Nombre.Name].Value.ToString(),
                _DGVDispositivos.Rows[fila].Cells[C_Disp_IP.Name].Value.ToString(),
                Properties.Resources.LoginCorrecto + nombre);
        }

        /// <summary>
        /// Se ha detectado un logout
        /// </summary>
        /// <param name="idRecurso">ID recurso</param>
        public void DispositivoLogout(string idRecurso)
        {
            // Buscamos el id recuso solicitado
            int fila = this.BuscarDispositivoPorID(idRecurso);

            // Si no ha encontrado el dispositivo
            if (fila == -1)
            {
                // Añadimos un error al log
                NuevaEntradaLog(TipoEntradaLog.ERROR, idRecurso, "", "", "", Properties.Resources.LogoutDispositivoNoRegistrado);
                // A logout for an unknown device is logged as an error only, and no row is
                // changed.
                return;
            }

            // Actualizamos el usuario del dispositivo
            _DGVDispositivos.Rows[fila].Cells[C_Disp_Usuario.Name].Value = "";

            // Añadimos una entrada al log
            NuevaEntradaLog(TipoEntradaLog.ATENCION, idRecurso,
                _DGVDispositivos.Rows[fila].Cells[C_Disp_Identificador.Name].Value.ToString(),
                _DGVDispositivos.Rows[fila].Cells[C_Disp_Nombre.Name].Value.ToString(),
                _DGVDispositivos.Rows[fila].Cells[C_Disp_IP.Name].Value.ToString(), 
                Properties.Resources.LogoutCorrecto);
        }

        /// <summary>
        /// Tipo de entrada en el log
        /// </summary>
        public enum TipoEntradaLog
        {
            /// <summary>
            /// The numeric values do not follow severity, since DEBUG is 2 and sits above ATENCION.
            /// Colour comes only from the switch in NuevaEntradaLog, never from comparing these
            /// numbers.
            /// </summary>
            INFO = 0,
            ATENCION = 1,
            DEBUG = 2,
            ERROR = 3
        }
    }
}
