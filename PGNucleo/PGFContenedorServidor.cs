/*
 * Runs the server inside its main window: loading starts the PGServidor and adds one grid row per
 * service, a one-second timer then rewrites the state column, and closing stops the timer before
 * the server. Rows are matched to services by position only, so the grid stays right only while
 * Servicios keeps its load-time order.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>
    /// Main window of the server: lists the services with their state; a double click opens a service's window.
    /// </summary>
    public class PGFContenedorServidor : Form
    {
        private readonly PGServidor _Servidor;
        private readonly DataGridView _ListaServicios;
        private readonly Timer _Refresco;

        /// <summary>The server that the services run in.</summary>
        public static PGIContenedorServidor IContenedorServidor { get; set; }

        public PGFContenedorServidor(PGServidor servidor)
        {
            _Servidor = servidor;
            Text = "PAServidor";
            Size = new System.Drawing.Size(700, 500);
            _ListaServicios = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            _ListaServicios.Columns.Add("ID", "ID");
            _ListaServicios.Columns.Add("Servicio", "Servicio");
            _ListaServicios.Columns.Add("Estado", "Estado");
            // RowIndex is -1 when the header is double-clicked; AbrirServicio rejects it.
            _ListaServicios.CellDoubleClick += (s, e) => AbrirServicio(e.RowIndex);
            Controls.Add(_ListaServicios);
            // A Windows Forms timer ticks on the UI thread, so Refrescar can write the grid
            // without Invoke.
            _Refresco = new Timer { Interval = 1000 };
            _Refresco.Tick += (s, e) => Refrescar();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _Servidor.Iniciar();
            foreach (PGServicio servicio in _Servidor.Servicios)
                _ListaServicios.Rows.Add(servicio.IDServicio, servicio.Nombre, "");
            Refrescar();
            _Refresco.Start();
        }

        /// <summary>Shown state of each service: running, stopped, or not allowed by the licence.</summary>
        public string Estado(PGServicio servicio)
        {
            if (servicio.Iniciado)
                return "Iniciado";
            // A running service shows Iniciado even without a licence; the licence check only
            // separates Detenido from Sin licencia.
            return _Servidor.PermitidoPorLicencia(servicio) ? "Detenido" : "Sin licencia";
        }

        private void Refrescar()
        {
            // Bounded by both counts so a change in the number of services cannot index past the
            // rows created at load.
            for (int i = 0; i < _Servidor.Servicios.Count && i < _ListaServicios.Rows.Count; i++)
                _ListaServicios.Rows[i].Cells[2].Value = Estado(_Servidor.Servicios[i]);
        }

        private void AbrirServicio(int fila)
        {
            if (fila < 0 || fila >= _Servidor.Servicios.Count)
                return;
            PGVentanaServicio ventana = _Servidor.Servicios[fila].Ventana;
            if (ventana != null)
            {
                // Show with BringToFront brings back a service window that closing had only
                // hidden.
                ventana.Show();
                ventana.BringToFront();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stopped first so no tick queries the server while Finalizar runs.
            _Refresco.Stop();
            _Servidor.Finalizar();
            base.OnFormClosed(e);
        }
    }
}
