/*
 * Builds a display name for an alert actor by looking up its ID in the table that matches its
 * actor type. It falls back to the type's name when there is no row or the type has no case.
 */
using System.Linq;
using BD;

namespace PAComun.SistemaAvisos
{
    public partial class SAActorAviso
    {
        /// <summary>The actor's name as BD holds it (else its type's name); with conTipo, after its type ("Recurso: X").</summary>
        public string ToStringCompleto(BDDataContext dc, bool conTipo)
        {
            string nombre = null;
            switch ((SATipoActor)IDTipoActor)
            {
                case SATipoActor.Cliente:
                case SATipoActor.Trabajador: nombre = dc.PAC_Personas.Where(x => x.ID == ID).Select(x => x.NombreCompleto).FirstOrDefault(); break;
                case SATipoActor.Recurso: nombre = dc.REC_Recursos.Where(x => x.ID == ID).Select(x => x.Nombre).FirstOrDefault(); break;
                case SATipoActor.Zona: nombre = dc.PLA_Zonas.Where(x => x.ID == ID).Select(x => x.Nombre).FirstOrDefault(); break;
                case SATipoActor.GrupoTrabajador: nombre = dc.TRA_GrupoTrabajadors.Where(x => x.ID == ID).Select(x => x.Nombre).FirstOrDefault(); break;
            }
            // A type outside the switch, or an ID with no row, leaves nombre null. For example, a
            // Zona with no row shows as "Zona", or "Zona: Zona" with conTipo.
            nombre = nombre ?? ((SATipoActor)IDTipoActor).ToString();
            return conTipo ? (SATipoActor)IDTipoActor + ": " + nombre : nombre;
        }
    }
}
