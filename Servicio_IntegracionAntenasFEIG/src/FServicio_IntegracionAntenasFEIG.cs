/*
 * Reuses the laundry service's window and refills its concentrator and antenna grids from this
 * service's hardware lists. Controls are found by name, and rows by the resource ID stored in each
 * row's Tag.
 */
using System.Linq;
using System.Windows.Forms;
using PAComun.ConfiguracionRecursosXML;
using Servicio_IntegracionAntenasFEIG.Models;

namespace Servicio_IntegracionAntenasFEIG
{
    /// <summary>
    /// The service's window: part 025's window (log, concentrator and antenna grids), its lists filled from this
    /// service's cache and its calls taking this part's models.
    /// </summary>
    public class FServicio_IntegracionAntenasFEIG : Servicio_IntegracionAntenasFEIGLavanderia.FServicio_IntegracionAntenasFEIG
    {
        public FServicio_IntegracionAntenasFEIG()
        {
            // The base window's log menu switches the laundry service's logs; this service has none.
            Rejilla("_DGVLog").ContextMenuStrip = new ContextMenuStrip();
        }

        private Servicio_IntegracionAntenasFEIG MiServicio => (Servicio_IntegracionAntenasFEIG)Servicio;

        /// <summary>
        /// Searches all nested controls; Single throws if the name is missing or appears more than
        /// once.
        /// </summary>
        private DataGridView Rejilla(string nombre) => (DataGridView)Controls.Find(nombre, true).Single();

        /// <summary>
        /// Rows are matched by the resource ID stored in their Tag; returns null when no row has
        /// it.
        /// </summary>
        private DataGridViewRow Fila(string rejilla, int idRecurso) => Rejilla(rejilla).Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (int)r.Tag == idRecurso);

        public void EscribirMensaje(TipoMensajeLog tipo, string mensaje)
        {
            // Converts by numeric value, so the two TipoMensajeLog enums must keep the same
            // numbering.
            EscribirMensaje((Servicio_IntegracionAntenasFEIGLavanderia.Models.TipoMensajeLog)(int)tipo, mensaje);
        }

        /// <summary>
        /// new hides the base method, so code that calls it through the base window type runs the
        /// base version, not this one.
        /// </summary>
        public new void Concentradores_CargarLista()
        {
            Rejilla("_DGVConcentradores").Rows.Clear();
            foreach (RecursoHardware con in MiServicio.ListaRecursosHardware_Concentradores)
            {
                Rejilla("_DGVConcentradores").Rows.Add(con.IDRecurso, null, null, EstadosDispositivo.CONSULTANDO, "", "");
                // The Tag is set right after the row is added, before
                // Concentrador_ActualizarInfoConfiguracion looks the row up through it.
                Rejilla("_DGVConcentradores").Rows.Cast<DataGridViewRow>().Last().Tag = con.IDRecurso;
                Concentrador_ActualizarInfoConfiguracion(con);
            }
        }

        public void Concentrador_ActualizarInfoConfiguracion(RecursoHardware con)
        {
            DataGridViewRow fila = Fila("_DGVConcentradores", con.IDRecurso);
            Concentrador_ID_ISC_LRU1002_EU cfg = (Concentrador_ID_ISC_LRU1002_EU)con.ConfigRecurso;
            // A configuration of another type makes the cast throw. A missing row or configuration
            // leaves the row as it was added.
            if (fila == null || cfg == null)
                return;
            fila.Cells[1].Value = cfg.SerialNumber;
            fila.Cells[2].Value = cfg.IPConcentrador;
        }

        public new void Antenas_CargarLista()
        {
            Rejilla("_DGVAntenas").Rows.Clear();
            // Sorted by parent, then by ID, so each concentrator's antennas are listed together,
            // with antennas that have no parent first.
            foreach (RecursoHardware ant in MiServicio.ListaRecursosHardware_Antenas.OrderBy(r => r.IDRecursoPadre).ThenBy(r => r.IDRecurso))
            {
                // Columns are ID, parent, connection, serial, an empty cell, and state. An antenna
                // without a parent starts as NO_INSTALADO; the rest start as CONSULTANDO.
                Rejilla("_DGVAntenas").Rows.Add(ant.IDRecurso, ant.IDRecursoPadre, ((Antena_RenneRix)ant.ConfigRecurso)?.ConexionConcentrador, ant.Recurso?.NSerie, null,
                    ant.IDRecursoPadre.HasValue ? EstadosDispositivo.CONSULTANDO : EstadosDispositivo.NO_INSTALADO, null, "");
                Rejilla("_DGVAntenas").Rows.Cast<DataGridViewRow>().Last().Tag = ant.IDRecurso;
            }
        }

        public void Antena_ActualizarInfoConfiguracion(RecursoHardware ant)
        {
        }

        public void Antena_SetEstado(int idRecurso, EstadosDispositivo estado)
        {
            DataGridViewRow fila = Fila("_DGVAntenas", idRecurso);
            if (fila != null)
                fila.Cells[5].Value = estado;
        }
    }
}
