using PAComun.ServicioAlarmas;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases
{
    public partial class Atencion
    {
        /// <summary>The activity that the attention records, if any.</summary>
        public TipoAccionActividad AccionActividad { get; set; }

        /// <summary>Attends every pending alarm of the room, not only the last one.</summary>
        public bool AtenderTodo { get; set; }
    }

}
