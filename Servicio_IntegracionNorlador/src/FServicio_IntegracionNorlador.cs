/*
 * Shows the owning service's terminals in a read-only grid, one row each, with the zone name (or
 * "Sin instalar"), the IP and the state. RellenarTabla rebuilds the rows from the service's
 * terminal list and the database, tagging each row with its terminal ID. ActualizarEstado finds
 * rows by that tag, so it only updates anything after RellenarTabla has run.
 */
namespace Servicio_IntegracionNorlador
{
    using ComponentFactory.Krypton.Toolkit;
    using global::BD;
    using PGNucleo;
    using System;
    using System.Linq;
    using System.Windows.Forms;

    internal partial class FServicio_IntegracionNorlador : PGNucleo.PGVentanaServicio
    {
        #region Constructor

        public FServicio_IntegracionNorlador()
            : base()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Evento

        private void FServicio_IntegracionNorlador_Load(object sender, System.EventArgs e)
        {
        }

        #endregion Evento

        #region Metodos públicos

        internal void RellenarTabla()
        {
            using (BDDataContext bd = new BDDataContext())
            {
                Servicio_IntegracionNorlador servicio = base.Servicio as Servicio_IntegracionNorlador;
                LVEstadoIP.Rows.Clear();
                foreach (var t in servicio._Terminales)
                {
                    // A terminal with no matching resource ID is logged and gets no row.
                    var recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == t.ID);
                    if (recurso == null)
                    {
                        PGLog.LogInfo("El recurso es null en RellenarTabla de FServicio_IntegracionNorlador");
                        continue;
                    }

                    int id;
                    if (recurso.PLA_Zona == null)
                    {
                        id = LVEstadoIP.Rows.Add("Sin instalar", t.IP, t.Estado.ToString());
                    }
                    else
                    {
                        id = LVEstadoIP.Rows.Add(recurso.PLA_Zona.Nombre, t.IP, t.Estado.ToString());
                    }

                    if (id != -1)
                    {
                        // The tag holds the terminal ID that ActualizarEstado matches rows
                        // against.
                        LVEstadoIP.Rows[id].Tag = t.ID;
                    }
                }
            }
        }

        internal void ActualizarEstado(Servicio_IntegracionNorlador.TerminalNorlador t)
        {
            for (int i = 0; i < LVEstadoIP.Rows.Count; i++)
            {
                // Checks every row, so each row tagged with this ID is updated; cell 2 is the
                // third column, the state.
                if ((int)LVEstadoIP.Rows[i].Tag == t.ID)
                {
                    LVEstadoIP.Rows[i].Cells[2].Value = t.Estado.ToString();
                }
            }
        }
        #endregion Metodos públicos
    }
}
