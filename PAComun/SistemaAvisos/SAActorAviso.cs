namespace PAComun.SistemaAvisos
{
    /// <summary>An actor of a notice (its origin, reference or doer): a type of actor and the ID of the row it is.</summary>
    public partial class SAActorAviso
    {
        public int IDTipoActor { get; set; }

        public int ID { get; set; }

        public static SAActorAviso De(SATipoActor tipo, int id)
        {
            SAActorAviso r;
            switch (tipo)
            {
                case SATipoActor.Cliente: r = new SAActorAviso_Cliente(); break;
                case SATipoActor.Trabajador: r = new SAActorAviso_Trabajador(); break;
                case SATipoActor.Recurso: r = new SAActorAviso_Recurso(); break;
                case SATipoActor.GrupoTrabajador: r = new SAActorAviso_GrupoTrabajador(); break;
                case SATipoActor.TodosTrabajadores: r = new SAActorAviso_TodosTrabajadores(); break;
                case SATipoActor.Sistema: r = new SAActorAviso_Sistema(); break;
                default: r = new SAActorAviso { IDTipoActor = (int)tipo }; break;
            }
            r.ID = id;
            return r;
        }
    }

    /// <summary>A client (resident) as the actor of a notice.</summary>
    public partial class SAActorAviso_Cliente : SAActorAviso
    {
        public SAActorAviso_Cliente()
        {
            IDTipoActor = (int)SATipoActor.Cliente;
        }
    }
}
