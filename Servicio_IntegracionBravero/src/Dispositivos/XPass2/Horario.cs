/*
 * Describes a schedule with database ids, an action, and start and end tables per day and period.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2
{
    public class Horario
    {
        public const int NumeroPeriodos = 5;
        public const int NumeroDias = 9;

        public uint Identificador { get; set; }
        public List<uint> ListaIdBaseDatos;

        public Grupo.TipoAccion Accion { get; set; }

        /// <summary>
        /// Indexed [day, period]: 9 days by 5 periods, all starting at zero.
        /// </summary>
        private int[,] _Inicio = new int[NumeroDias, NumeroPeriodos];
        private int[,] _Fin = new int[NumeroDias, NumeroPeriodos];
    }
}
