using System.Xml.Serialization;

namespace PAComun.SistemaAvisos
{
    /// <summary>Two actors are the same when they are of the same type and ID.</summary>
    [XmlInclude(typeof(SAActorAviso_Cliente)), XmlInclude(typeof(SAActorAviso_Trabajador)), XmlInclude(typeof(SAActorAviso_Recurso)),
     XmlInclude(typeof(SAActorAviso_GrupoTrabajador)), XmlInclude(typeof(SAActorAviso_TodosTrabajadores)), XmlInclude(typeof(SAActorAviso_Sistema))]
    public partial class SAActorAviso
    {
        public override bool Equals(object obj)
        {
            SAActorAviso otro = obj as SAActorAviso;
            return otro != null && otro.IDTipoActor == IDTipoActor && otro.ID == ID;
        }

        public override int GetHashCode()
        {
            return IDTipoActor * 397 ^ ID;
        }
    }

    /// <summary>A resource (terminal, device, PC) as the actor of a notice.</summary>
    public partial class SAActorAviso_Recurso : SAActorAviso
    {
        public SAActorAviso_Recurso()
        {
            IDTipoActor = (int)SATipoActor.Recurso;
        }
    }

    /// <summary>A group of workers (a profile) as the destination of a notice.</summary>
    public partial class SAActorAviso_GrupoTrabajador : SAActorAviso
    {
        public SAActorAviso_GrupoTrabajador()
        {
            IDTipoActor = (int)SATipoActor.GrupoTrabajador;
        }
    }

    /// <summary>Every worker as the destination of a notice.</summary>
    public partial class SAActorAviso_TodosTrabajadores : SAActorAviso
    {
        public SAActorAviso_TodosTrabajadores()
        {
            IDTipoActor = (int)SATipoActor.TodosTrabajadores;
        }
    }

    /// <summary>The system itself as the doer of an action (expired, automatic...).</summary>
    public partial class SAActorAviso_Sistema : SAActorAviso
    {
        public SAActorAviso_Sistema()
        {
            IDTipoActor = (int)SATipoActor.Sistema;
        }
    }

    /// <summary>The actor types as integers (IDTipoActor).</summary>
    public static class SATipoActorAviso
    {
        public const int CLIENTE = (int)SATipoActor.Cliente;
        public const int TRABAJADOR = (int)SATipoActor.Trabajador;
        public const int RECURSO = (int)SATipoActor.Recurso;
        public const int INT_Persona = TRABAJADOR;
    }
}
