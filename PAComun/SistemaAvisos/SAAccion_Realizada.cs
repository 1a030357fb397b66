using System;

namespace PAComun.SistemaAvisos
{
    /// <summary>An action done on a notice's firing: the pending action it answers, who did it, about whom, through which resource, with which reason and remarks.</summary>
    public partial class SAAccion_Realizada
    {
        public int? IDAccionPendiente { get; set; }

        public SADisparoAviso DisparoAviso { get; set; }

        public int IDTipoAccion { get; set; }

        public DateTime Fecha { get; set; } = DateTime.Now;

        public SAActorAviso Realizador { get; set; }

        public SAActorAviso Referencia { get; set; }

        public int? IDRecursoMedio { get; set; }

        public int? IDMotivoAccion { get; set; }

        public string Observaciones { get; set; }
    }
}
