/*
 * Fills the DataTables of searches that are built in code rather than read as plain rows. Each
 * method opens a BDDataContext, loads rows, shapes each one into an object array and hands the
 * arrays to Rellenar with the column names. Date filters run in the query, while Deshabilitado and
 * grouping run in memory after ToList. Worker names come one query at a time from NombreTrabajador
 * on the same context. BuscadoresAccesos narrows an already filled table to the logged-in user's
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BD;
using PGNucleo.Clases.Areas.PGBuscador;
using PGNucleo.Clases.Areas.PGSesion;

namespace PAComun
{
    /// <summary>The code that fills the searches of the views whose rows are not plain SQL (PGConfigBuscadorDataTableDelegate).</summary>
    public static partial class Buscadores
    {
        /// <summary>Adds the columns that the table lacks, then the rows.</summary>
        private static void Rellenar(DataTable tabla, string[] columnas, IEnumerable<object[]> filas)
        {
            // Columns that already exist keep their type, and missing ones are added as string
            // columns. Existing rows are kept, so a second call appends more rows.
            foreach (string columna in columnas.Where(c => !tabla.Columns.Contains(c)))
                tabla.Columns.Add(columna);
            foreach (object[] fila in filas)
            {
                DataRow nueva = tabla.NewRow();
                for (int i = 0; i < columnas.Length; i++)
                    nueva[columnas[i]] = fila[i] ?? DBNull.Value;
                tabla.Rows.Add(nueva);
            }
        }

        /// <summary>Each worker's time between pairs of punches (in, out) today, in hours.</summary>
        public static void BuscadorTiempoEnOficina_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                DateTime hoy = DateTime.Today;
                // Deshabilitado != true keeps both false and null punches.
                var fichajes = dc.PREA_Fichajes.Where(f => f.Fecha >= hoy).ToList().Where(f => f.Deshabilitado != true).GroupBy(f => f.IDTrabajador);
                Rellenar(tabla, new[] { "Trabajador", "Horas" }, fichajes.Select(g =>
                {
                    List<DateTime> fechas = g.Select(f => f.Fecha).OrderBy(f => f).ToList();
                    // Consecutive sorted punches are paired as in and out: 08:00, 12:00, 13:00,
                    // 17:30 give 4 + 4.5 = 8.5 hours. Integer division drops a trailing odd punch,
                    // so a worker still inside adds no open time.
                    double horas = Enumerable.Range(0, fechas.Count / 2).Sum(i => (fechas[2 * i + 1] - fechas[2 * i]).TotalHours);
                    // Rounds to two decimals, so 7.3333 becomes 7.33.
                    return new object[] { NombreTrabajador(dc, g.Key), Math.Round(horas, 2) };
                }));
            }
        }

        /// <summary>The visits with their end (still open when it has none).</summary>
        public static void BuscadorVisitasContratasEntradaSalida_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla)
        {
            using (BDDataContext dc = new BDDataContext())
                Rellenar(tabla, new[] { "Visita", "Salida" }, dc.VIS_Visitas.ToList().Select(v => new object[] { v.ID, v.FechaFin }));
        }

        /// <summary>
        /// Returns null when no worker has that IDPersona, which leaves the cell empty. Each call
        /// runs its own query.
        /// </summary>
        private static string NombreTrabajador(BDDataContext dc, int id) => dc.TRA_Trabajadors.FirstOrDefault(t => t.IDPersona == id)?.NombreCompleto;

        /// <summary>The searches of the presence module: punches, schedules and special days.</summary>
        public static partial class BuscadoresPresencia
        {
            /// <summary>The punches from desde on: worker, date and whether it was entered by hand.</summary>
            private static void Fichajes(DataTable tabla, DateTime desde)
            {
                using (BDDataContext dc = new BDDataContext())
                    Rellenar(tabla, new[] { "Trabajador", "Fecha", "Manual" }, dc.PREA_Fichajes.Where(f => f.Fecha >= desde)
                        .OrderBy(f => f.Fecha).ToList().Where(f => f.Deshabilitado != true).Select(f => new object[] { NombreTrabajador(dc, f.IDTrabajador), f.Fecha, f.EsFichajeManual }));
            }

            public static void BuscadorFichajesDiarios_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla) => Fichajes(tabla, DateTime.Today);

            public static void BuscadorFichajesSemanales_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla) =>
                Fichajes(tabla, DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)));

            public static void BuscadorFichajesMensuales_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla) =>
                Fichajes(tabla, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));

            public static void BuscadorFichajesAnuales_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla) =>
                Fichajes(tabla, new DateTime(DateTime.Today.Year, 1, 1));

            /// <summary>
            /// DateTime.MinValue sets no lower bound, so every punch is listed.
            /// </summary>
            public static void BuscadorFichajesPeriodo_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla) => Fichajes(tabla, DateTime.MinValue);

            /// <summary>The workers inside now: an odd number of punches today.</summary>
            public static void BuscadorDentro_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla)
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    DateTime hoy = DateTime.Today;
                    // An odd number of punches today means the last one was an entry, so Entrada
                    // is that latest punch. Two punches (in and out) leave the worker out.
                    Rellenar(tabla, new[] { "Trabajador", "Entrada" }, dc.PREA_Fichajes.Where(f => f.Fecha >= hoy).ToList().Where(f => f.Deshabilitado != true)
                        .GroupBy(f => f.IDTrabajador).Where(g => g.Count() % 2 == 1).Select(g => new object[] { NombreTrabajador(dc, g.Key), g.Max(f => f.Fecha) }));
                }
            }

            public static void BuscadorTiposJornada_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla)
            {
                using (BDDataContext dc = new BDDataContext())
                    Rellenar(tabla, new[] { "ID", "Descripcion" }, dc.PREA_TipoHoras.ToList().Select(t => new object[] { t.ID, t.Descripcion }));
            }

            /// <summary>Today's scheduled punches.</summary>
            public static void BuscadorJornadas_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla)
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // The window runs from today's midnight up to, but not including, tomorrow's
                    // midnight.
                    DateTime hoy = DateTime.Today, manana = hoy.AddDays(1);
                    Rellenar(tabla, new[] { "Trabajador", "Fecha" }, dc.PREA_FichajeTeoricos.Where(f => f.Fecha >= hoy && f.Fecha < manana).ToList()
                        .Select(f => new object[] { NombreTrabajador(dc, f.IDTrabajador), f.Fecha.AddMinutes(f.Minutos) }));
                }
            }

            /// <summary>How many punches each worker has scheduled this month.</summary>
            public static void BuscadorPlanillas_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla)
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // The month window includes its first day and excludes the first day of the
                    // next month.
                    DateTime mes = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), siguiente = mes.AddMonths(1);
                    Rellenar(tabla, new[] { "Trabajador", "FichajesTeoricos" }, dc.PREA_FichajeTeoricos.Where(f => f.Fecha >= mes && f.Fecha < siguiente).ToList()
                        .GroupBy(f => f.IDTrabajador).Select(g => new object[] { NombreTrabajador(dc, g.Key), g.Count() }));
                }
            }

            /// <summary>The special days (partial leave) of the workers.</summary>
            public static void BuscadorVacacionesParciales_RellenarDataTable(PGConfigBuscadorDataTableDelegate buscador, DataTable tabla)
            {
                using (BDDataContext dc = new BDDataContext())
                    Rellenar(tabla, new[] { "Trabajador", "Fecha" }, dc.PREA_DiaEspecials.ToList().Select(d => new object[] { NombreTrabajador(dc, d.IDTrabajador), d.Fecha }));
            }
        }

        public static partial class BuscadoresAccesos
        {
            /// <summary>The server's own session (-1) sees every access; a user only the rows of its IDUsuario.</summary>
            public static DataTable FiltrarAccesosPorUsuarioLogeado(DataTable resultados, PGSesion sesion)
            {
                // The table comes back unchanged when there is no session, when the session id is
                // -1, or when it has no IDUsuario column.
                if (sesion == null || sesion.IDUsuario == -1 || !resultados.Columns.Contains("IDUsuario"))
                    return resultados;
                // Clone copies the schema without rows, so the result has the same columns for
                // ImportRow.
                DataTable r = resultados.Clone();
                // Ids are compared as text, so a cell holding 5 matches a session id of 5. A
                // DBNull cell gives empty text, which does not equal the id's text.
                foreach (DataRow fila in resultados.Rows.Cast<DataRow>().Where(f => Equals(f["IDUsuario"]?.ToString(), sesion.IDUsuario.ToString())))
                    r.ImportRow(fila);
                return r;
            }
        }
    }
}
