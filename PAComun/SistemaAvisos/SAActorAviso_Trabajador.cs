namespace PAComun.SistemaAvisos
{
    /// <summary>A worker as the actor of a notice.</summary>
    public partial class SAActorAviso_Trabajador : SAActorAviso
    {
        public SAActorAviso_Trabajador()
        {
            IDTipoActor = (int)SATipoActor.Trabajador;
        }
    }

    public partial class SAActorAviso
    {
        /// <summary>The actor is a person (a client or a worker), so ID is a PAC_Personas row.</summary>
        public bool EsPersona => IDTipoActor == (int)SATipoActor.Cliente || IDTipoActor == (int)SATipoActor.Trabajador;
    }
}
