/*
 * Shows a capped, timestamped event log and a grid of device resources read from the database, one
 * row per resource ID. Reset fills the grid with every resource whose type is -68, and the other
 * public methods add, update or remove single rows. All of them find rows through GetRowByID, by
 * the ID text kept in the IDRecurso cell. These methods touch grid controls directly, so callers
 * on other threads reach them through Control.Invoke, as NotificadorInterfaz does.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BD;
using PGNucleo;
using System.ServiceModel.Web;
using PAComun.ConfiguracionRecursosXML;
using PAComun;

namespace Servicio_IntegracionMovil
{
    public partial class FServicioIntegracionMovil : PGVentanaServicio
    {
        /// <summary>
        /// Upper bound on rows kept in the event log; SetEvento drops the oldest rows to stay
        /// within it.
        /// </summary>
        private int _NumMaximoEventos = 255;

        public FServicioIntegracionMovil()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resetea la ventana.
        /// </summary>
        public void Reset()
        {
            // Clearing first means rows for resources no longer in the database do not survive a
            // reset.
            _GridConsolas.Rows.Clear();

            using (BDDataContext dataContext = new BDDataContext())
            {
                // Sacar todas las consolas
                foreach (var recurso in dataContext.REC_Recursos.Where(x => x.IDTipoRecurso == -68))
                {
                    InsertarDispositivo(recurso.ID);
                }
            }
        }

        public void SetEvento(string texto)
        {
            lock (this)
            {
                // A while rather than an if, so a log already over the cap is trimmed back. For
                // example, with 255 rows one row is removed and the new one is added, so the count
                // stays at 255.
                while (_NumMaximoEventos <= _ListaEventos.Rows.Count)
                {
                    _ListaEventos.Rows.RemoveAt(0);
                }

                int rowNdx = _ListaEventos.Rows.Add();
                DataGridViewRow row = _ListaEventos.Rows[rowNdx];
                // The time is stored as text in the current culture's default DateTime format.
                row.Cells[0].Value = DateTime.Now.ToString();
                row.Cells[1].Value = texto;
            }
        }

        private DataGridViewRow GetRowByID(int ID)
        {
            foreach (DataGridViewRow row in _GridConsolas.Rows)
            {
                // IDRecurso cells hold the ID as a string (InsertarDispositivo stores
                // ID.ToString()), so the match is on text, and the cast makes == compare string
                // values. This is a linear scan, so its cost grows with the number of rows.
                if ((string)row.Cells["IDRecurso"].Value == ID.ToString())
                    return row;
            }
            return null;
        }
        public void InsertarDispositivo(int IDRecurso)
        {
            var row = GetRowByID(IDRecurso);
            // An existing row is left as it is, so repeated inserts for one ID do not add a second
            // row.
            if (row == null)
            {
                using (BDDataContext dataContext = new BDDataContext())
                {
                    // Crear el list item
                    int rowNdx = _GridConsolas.Rows.Add(1);
                    // The row is added before the resource is looked up. If the resource is not
                    // found, or its configuration reads as null, an empty row with no IDRecurso
                    // value stays in the grid.
                    row = _GridConsolas.Rows[rowNdx];
                    REC_Recurso recurso = dataContext.REC_Recursos.FirstOrDefault(x => x.ID == IDRecurso);
                    if (recurso != null)
                    {
                        // The cast throws InvalidCastException if the configuration read for this
                        // resource is of another type.
                        DispositivoAndroid disp = (DispositivoAndroid)ExtensionBD.LeerConfiguracion(recurso);
                        if (disp != null)
                        {
                            row.Cells["IDRecurso"].Value = IDRecurso.ToString();
                            row.Cells["Nombre"].Value = recurso.Nombre;
                            row.Cells["IDDispositivo"].Value = disp.Identificador;
                            row.Cells["Token"].Value = disp.Android_Token;
                        }
                    }
                }
            }
        }

        public void ActualizarEstadoDispositivo(int IDRecurso, string IDDispositivo, string token)
        {
            var row = GetRowByID(IDRecurso);
            if (row == null)
            {
                // A missing row is first built from the database, then looked up again so the new
                // row can be updated.
                InsertarDispositivo(IDRecurso);
                row = GetRowByID(IDRecurso);
            }
            row.Cells["IDDispositivo"].Value = IDDispositivo;
            row.Cells["Token"].Value = token;
        }
        public void ActualizarLoginDipositivo(int IDRecurso, string login)
        {
            var row = GetRowByID(IDRecurso);
            if (row == null)
            {
                InsertarDispositivo(IDRecurso);
                row = GetRowByID(IDRecurso);
            }
            row.Cells["Usuario"].Value = login;
        }
        public void EliminarDispositivo(int IDRecurso)
        {
            // Unknown IDs are ignored.
            var row = GetRowByID(IDRecurso);
            if (row != null)
            {
                _GridConsolas.Rows.Remove(row);
            }
        }

    }
}
