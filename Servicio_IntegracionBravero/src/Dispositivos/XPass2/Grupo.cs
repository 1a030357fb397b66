/*
 * Describes a group bound to one schedule, with its database ids and an action to apply.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2
{
    public class Grupo
    {
        public enum TipoAccion
        {
            NADA,
            INSERTAR,
            ELIMINAR
        }

        public static uint IdGrupoSiempre = 254;
        public static uint IdGrupoNunca = 253;

        public uint Identificador { get; set; }
        public uint IdHorario { get; set; }
        public List<uint> ListaIdBaseDatos;
        public TipoAccion Accion { get; set; }

        /// <summary>
        /// Compares only IdHorario, so Identificador and ListaIdBaseDatos are ignored.
        /// </summary>
        public bool EsIgual(Grupo grupo)
        {
            return IdHorario == grupo.IdHorario;
        }
    }
}
