/*
 * Shows the service's connected clients in a read-only grid, rebuilding the whole table from the
 * service's client register each time the service asks the window to refresh. Each row holds a
 * client's address, with its IDRecurso when it has one, and a summary of its active apartados.
 */
using PGNucleo;
using System;

using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Servicio_ControlClientes
{
  	public partial class FServicio_ControlClientes : PGVentanaServicio
    {
        private Servicio_ControlClientes _Servicio;
        public FServicio_ControlClientes()
        {
            InitializeComponent();
        }

        protected override void OnActualizarControles(PGServicio servicio)
        {
            base.OnActualizarControles(servicio);

            // The reference is kept so the register can be read; the cast assumes only
            // Servicio_ControlClientes refreshes this window.
            _Servicio = (Servicio_ControlClientes)servicio;

            //Establecer explorador
            DataTable StrGridClientes = new DataTable();
            DataColumn ColCliente = new DataColumn("Cliente");
            DataColumn ColApartadosActivos = new DataColumn("ApartadosActivos");

            ColCliente.Caption = Properties.Resources.Cliente; //"Cliente";
            ColApartadosActivos.Caption = Properties.Resources.ApartadosActivos; //"Apartados Activos";

            StrGridClientes.Columns.Add(ColCliente);
            StrGridClientes.Columns.Add(ColApartadosActivos);

            // ToList copies the values so the loop works on a snapshot, and rows come out in the
            // SortedList's address order.
            foreach (Servicio_ControlClientes.Cliente cli in _Servicio._Clientes.Values.ToList())
            {
                DataRow newRow = StrGridClientes.NewRow();

                newRow[ColCliente] = cli.Direccion;
                if (cli.IDRecurso != null)
                    newRow[ColCliente] += " (IDRecurso = " + cli.IDRecurso + ")";

                // The summary joins apartado IDs with ";" and adds a count for repeated instances:
                // apartado 3 once and apartado 8 twice reads "3;8(x2)".
                StringBuilder sb = new StringBuilder("");
                foreach (var Apartado in cli.ApartadosActivos)
                {
                    if (sb.Length>0)
                        sb.Append(";");
                    sb.Append(Apartado.Key.ToString());
                    if (Apartado.Value.NumInstanciasApartado > 1)
                        sb.Append(String.Format("(x{0})", Apartado.Value.NumInstanciasApartado));
                }
                newRow[ColApartadosActivos] = sb;
                StrGridClientes.Rows.Add(newRow);
            }

            _GridClientes.DataSource = StrGridClientes;
        }
    }
}
