/*
 * Holds the state the register keeps per client: who it is and, for each open apartado, the event
 * types that apartado asked for and how many instances of it are open. The instance count lets one
 * apartado open several times and stay registered until its last instance closes.
 */
using PGNucleo;
using System.Collections.Generic;

namespace Servicio_ControlClientes
{
    partial class Servicio_ControlClientes
    {
        internal class InfoApartadoActivo
        {
            internal List<System.Type> ListaEventos { get; set; }
            internal int NumInstanciasApartado { get; set; }

            internal InfoApartadoActivo(List<System.Type> lista)
            {
                ListaEventos = lista;
                NumInstanciasApartado = 1;
            }

            internal void NuevaInstanciaApartado()
            {
                NumInstanciasApartado++;
            }

            //devulve true si ya no quedan instancias en vivo de este apartado
            internal bool EliminarInstanciaApartado()
            {
                NumInstanciasApartado--;
                // Comparing with <= still reports true if more deactivations arrive than
                // activations, so the caller drops the entry.
                return NumInstanciasApartado <= 0;
            }
        }

        internal class Cliente
        {
            public int IDUsuario { get; set; }
            public PGDireccionTCP Direccion { get; set; }
            /// <summary>
            /// Keyed by apartado ID and sorted, so the window lists apartados in ascending order.
            /// </summary>
            public SortedList<int, InfoApartadoActivo> ApartadosActivos = new SortedList<int, InfoApartadoActivo>();
            public System.DateTime UltimaComunicacion { get; set; }
            public List<int> Perfiles { get; set; } = new List<int>();
            public int? IDRecurso { get; set; }
        }


    }
}
