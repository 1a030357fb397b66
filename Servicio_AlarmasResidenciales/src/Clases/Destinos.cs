namespace Servicio_AlarmasResidenciales.Clases
{
    /// <summary>A worker as a destination: its user (for PGDestino_Usuario), its person and its worker type.</summary>
    public class DestinoTrabajador
    {
        public int IDUsuario { get; set; }

        public int IDTrabajador { get; set; }

        public int? IDTipoTrabajador { get; set; }

        public DestinoTrabajador(int? idUsuario, int idTrabajador, int? idTipoTrabajador)
        {
            IDUsuario = idUsuario ?? 0;
            IDTrabajador = idTrabajador;
            IDTipoTrabajador = idTipoTrabajador;
        }
    }

    /// <summary>A group of workers as a destination: its profile, its worker type and whether its members supervise.</summary>
    public class DestinoGrupoTrabajador
    {
        public int IDPerfil { get; set; }

        public int IDGrupo { get; set; }

        public int? IDTipoTrabajador { get; set; }

        public bool EsSupervisorLocal { get; set; }

        public bool EsSupervisorGlobal { get; set; }

        public DestinoGrupoTrabajador(int idPerfil, int idGrupo, int? idTipoTrabajador, bool esSupervisorLocal, bool esSupervisorGlobal)
        {
            IDPerfil = idPerfil;
            IDGrupo = idGrupo;
            IDTipoTrabajador = idTipoTrabajador;
            EsSupervisorLocal = esSupervisorLocal;
            EsSupervisorGlobal = esSupervisorGlobal;
        }
    }
}
