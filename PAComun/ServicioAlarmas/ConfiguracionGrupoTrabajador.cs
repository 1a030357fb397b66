using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>What the workers of a group may do with alarms (kept as XML in SAT_GrupoTrabajador.Configuracion).</summary>
    public partial class ConfiguracionGrupoTrabajador : PGObjetoSerializableXML
    {
        public bool PuedeAtenderAlarmas { get; set; }

        public bool PuedeAtenderAlarmasMedico { get; set; }

        public enum TModoRealizacionTareas { Nada, EntradaSalida, Todo, NoPuedeRealizarTareas, PulseraOTerminal, Tareas_Con_Inicio_Fin, CodificarTareasSinIniciarYFinalizar }

        public TModoRealizacionTareas ModoRealizacionTareas { get; set; }

        public int? CodigoAccionPorDefecto { get; set; }

        public bool PuedeCodificarTareas { get; set; }

        public bool RequiereCodigoCama { get; set; }

        /// <summary>Minutes a task may last.</summary>
        public int TiempoMaximoDeTarea { get; set; }
    }
}
