/*
 * Appends timestamped rows to the form's log grid, keeping at most 200 entries and following the
 * newest row only when the user was already looking at the end of the log.
 */
namespace Servicio_Contratas
{
    public partial class FServicio_Contratas : PGNucleo.PGVentanaServicio
    {
        public FServicio_Contratas()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Error messages (esInfo false) get a pink background.
        /// </summary>
        public void InsertarMensaje(string mensaje, bool esInfo)
        {
            // Trimming happens before the scroll position is read, so the indices below already
            // reflect the removal of the oldest row.
            if (_DGVLog.Rows.Count >= 200)
            {
                this._DGVLog.Rows.RemoveAt(0);
            }

            // Scroll state is captured before adding the row. For example, with the first shown
            // row at 10, 15 rows shown and 25 rows in total, the last index is 24 and the last
            // shown row is 24, so the view moves to 11.
            int primerIndiceMostrado = _DGVLog.FirstDisplayedScrollingRowIndex;
            // The true argument counts partly visible rows as displayed.
            int numeroRowsMostradas  = _DGVLog.DisplayedRowCount(true);
            int ultimoIndice         = _DGVLog.RowCount - 1;
            int ultimoFila           = primerIndiceMostrado + numeroRowsMostradas - 1;

            System.Windows.Forms.DataGridViewRow fila = _DGVLog.Rows[_DGVLog.Rows.Add(1)];

            fila.Cells[_Col_Fecha.Name].Value = System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff");
            fila.Cells[_Col_Texto.Name].Value = mensaje;
            if (!esInfo)
            {
                fila.DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 200, 200);
            }

            /* Si la ultima fila es visible traslado el scroll una posición para hacerla totalmente visible */
            if (ultimoIndice == ultimoFila)
            {
                _DGVLog.FirstDisplayedScrollingRowIndex = primerIndiceMostrado + 1;
            }

        }
    }
}
