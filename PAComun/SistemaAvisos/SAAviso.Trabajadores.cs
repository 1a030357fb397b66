using System.Collections.Generic;
using System.Linq;

namespace PAComun.SistemaAvisos
{
    public partial class SAAviso
    {
        /// <summary>The workers that the notice is for (its destinations of type Trabajador).</summary>
        public List<int> GetIdTrabajadoresDestino()
        {
            return Destinos.Where(x => x.IDTipoActor == (int)SATipoActor.Trabajador).Select(x => x.ID).Distinct().ToList();
        }
    }
}
