using PGNucleo;

namespace PAComun.SistemaAvisos
{
    /// <summary>Asks part 016 to do an action on a notice (sent by the devices' services).</summary>
    public partial class SAEvento_RealizarAccion : PGEvento
    {
        public SAAccion_Realizada AccionRealizada { get; set; }
    }

    /// <summary>Tells that an action has been done on a notice.</summary>
    public partial class SAEvento_AccionRealizada : global::Eventos.PGEventoUsuario
    {
    }

    /// <summary>Tells that a notice waits for a new action, with the last one done.</summary>
    public partial class SAEvento_NuevaAccionPendiente : global::Eventos.PGEventoUsuario
    {
        public SAAviso Aviso { get; set; }

        public SAAccion_Pendiente AccionPendiente { get; set; }

        public SAAccion_Realizada UltimaAccionRealizada { get; set; }
    }

    /// <summary>Creates a notice (or tells that one has been created).</summary>
    public partial class SAEvento_CrearNuevoAviso : PGEvento
    {
        public SAAviso Aviso { get; set; }
    }
}
