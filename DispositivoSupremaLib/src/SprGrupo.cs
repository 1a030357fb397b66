using System.Collections.Generic;

namespace DispositivoSupremaLib
{
    public class SprGrupo
    {
        public enum TipoAccion { NADA, INSERTAR, ELIMINAR };

        public static uint IdGrupoSiempre = 254;
        public static uint IdGrupoNunca = 253;

        // Identificador en el hardware de Suprema
        public uint Identificador { get; set; }

        // Ref en la tabla niHorarios del sistema
        public uint IdHorario { get; set; }

        // Qué operación se ha de realizar con este grupo
        public TipoAccion Accion { get; set; }

        // Correspondencias del grupo en la base de datos
        public List<uint> listaIdBaseDatos;

        public bool EsIgual(SprGrupo grupoBD)
        {
            // Equality here means the same schedule only; Identificador, Accion and
            // listaIdBaseDatos are ignored, so groups with different hardware ids can match.
            return (IdHorario == grupoBD.IdHorario);
        }
        public SprGrupo()
        {
            // listaIdBaseDatos is not created here and stays null until assigned.
            IdHorario = 0;
        }
    }
}
