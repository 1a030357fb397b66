using System;
using System.Windows.Forms;
using PGNucleo;
using Servicio_TarificacionTelefonica.Properties;

namespace Servicio_TarificacionTelefonica
{
	public partial class FServicioTarificacion : PGVentanaServicio
	{
		/// <summary>
		/// Máximo de filas en el log
		/// </summary>
		int _MaxMensajes = 100;

		/// <summary>
		/// Indica si se muestra o no el log
		/// </summary>
		bool _MostrarLog;
		

		public FServicioTarificacion()
		{
			InitializeComponent();
        }


        /// <summary>
        /// Inserta un mensaje en el panel
        /// </summary>
        /// <param name="mensaje"></param>
        public void MensajeLog(string mensaje, bool mostrarSiempre)
        {
			// Solo inserta el elemento en caso de que no estén ocultos los mensajes
			if (_MostrarLog | mostrarSiempre)
			{
				// Locking the form serializes writers to the grid alongside the Invoke used by the
				// notifier.
				lock (this)
				{
					// Fecha actual
					DateTime ahora = DateTime.Now;
					// Minute precision only; messages within the same minute share a timestamp.
					string fecha = ahora.ToString("dd.MM.yyyy HH:mm ");

					// Si se ha llenado el listado se elimina el primer elemento
					if (ListaMensajes.Rows.Count >= _MaxMensajes)
						ListaMensajes.Rows.RemoveAt(0);

					// Se añade al log
					DataGridViewRow fila = ListaMensajes.Rows[ListaMensajes.Rows.Add(1)];

					fila.Cells[0].Value = fecha;
					fila.Cells[1].Value = mensaje;
				}
			}
        }

		private void MostrarLog_CheckStateChanged(object sender, EventArgs e)
		{
			CheckBox control = (sender as CheckBox);

			_MostrarLog = control.Checked;
		}
	}
}
