using System.Collections.Generic;
using System.Linq;
using BD;

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>
        /// The roles a worker has through its groups (IDTipoTrabajador: doctor -2, nurse -1, maintenance -4; a
        /// supervisor group); true when it has any. Parts 018, 032 and 050 name the outs each in their own way.
        /// </summary>
        public static bool GetPermisosTrabajador(this TRA_Trabajador trabajador, out bool esMedico, out bool esEnfermera, out bool esMantenimiento, out bool esSupervisor)
        {
            List<TRA_GrupoTrabajador> grupos = trabajador?.ListaGruposTrabajadores ?? new List<TRA_GrupoTrabajador>();
            esMedico = grupos.Any(g => g.IDTipoTrabajador == -2);
            esEnfermera = grupos.Any(g => g.IDTipoTrabajador == -1);
            esMantenimiento = grupos.Any(g => g.IDTipoTrabajador == -4);
            esSupervisor = grupos.Any(g => g.EsSupervisorLocal == true || g.EsSupervisorGlobal == true);
            return esMedico || esEnfermera || esMantenimiento || esSupervisor;
        }
    }
}
