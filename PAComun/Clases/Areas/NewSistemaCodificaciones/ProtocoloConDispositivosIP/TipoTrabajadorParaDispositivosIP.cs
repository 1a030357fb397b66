using System.Linq;
using BD;

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.TipoDeTrabajador
{
    /// <summary>
    /// What an IP device needs to know of a worker type: its permission bits, its touch-screen permissions (as bits and
    /// as a ';' list) and its session timeout in seconds.
    /// </summary>
    public class TipoTrabajadorParaDispositivosIP
    {
        public const uint PermisoSupervisorLocal = 1u << 30;
        public const uint PermisoSupervisorGlobal = 1u << 31;

        public int ID { get; }
        public uint Permisos { get; set; }
        public string Menus { get; set; } = "";
        public int Timeout { get; set; }
        public string PermisosConsola { get; set; } = "";

        public TipoTrabajadorParaDispositivosIP(int idTipoTrabajador)
        {
            ID = idTipoTrabajador;
            using (BDDataContext dc = new BDDataContext())
            {
                Timeout = dc.SBA_TipoTrabajadors.Where(x => x.ID == idTipoTrabajador).Select(x => x.TiempoTimeoutEnTerminal).FirstOrDefault() ?? 0;
                var permisos = dc.SBA_PantallaTactilPermiso_TipoTrabajadors.Where(x => x.IDTipoTrabajador == idTipoTrabajador)
                    .Select(x => x.IDTipoPermisoPantallaTactil).ToList();
                foreach (int p in permisos.Select(System.Math.Abs).Where(p => p < 30)) Permisos |= 1u << p;
                PermisosConsola = string.Join(";", permisos);
            }
        }

        public static uint SetPermisoSupervisorLocal(uint permisos) { return permisos | PermisoSupervisorLocal; }

        public static uint SetPermisoSupervisorGlobal(uint permisos) { return permisos | PermisoSupervisorGlobal; }
    }
}

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.TipoDeTrabajador
{
    /// <summary>The worker types (SBA_TipoTrabajadors.ID) that IP devices tell apart.</summary>
    public enum EnumTiposEmpleado
    {
        SANITARIO = SBA_TipoTrabajador.EnumTipoSistema.Enfermeria,
        COORDINATOR = SBA_TipoTrabajador.EnumTipoSistema.Medico,
        SUPPLIER = SBA_TipoTrabajador.EnumTipoSistema.Limpieza,
        ADMINISTRATIVO = SBA_TipoTrabajador.EnumTipoSistema.Administracion
    }

    /// <summary>The worker type codes of the IP devices' protocol.</summary>
    public enum TipoTrabajador
    {
        SANITARIO = 1,
        SUPPLIER = 2,
        COORDINATOR = 3,
        ADMINISTRATIVO = 4
    }
}
