/*
 * Groups a task with its field definitions, time slots and user assignments. The constructor
 * stores the four references exactly as given, with no copying and no null checks.
 */
using System.Collections.Generic;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Tareas
{
    public class TareaCompletaGaltevia
    {
        public TareaGaltevia Motivo { get; set; }
        public IList<TareaGalteviaCampos> Campos { get; set; }
        public IList<TareaGalteviaFranja> Franjas { get; set; }
        public IList<TareaAsignadaGaltevia> UsuariosTareas { get; set; }

        public TareaCompletaGaltevia(TareaGaltevia tarea, IList<TareaGalteviaCampos> campos, IList<TareaGalteviaFranja> franjas, IList<TareaAsignadaGaltevia> asignadas)
        {
            Motivo = tarea;
            Campos = campos;
            Franjas = franjas;
            UsuariosTareas = asignadas;

        }
    }
}
