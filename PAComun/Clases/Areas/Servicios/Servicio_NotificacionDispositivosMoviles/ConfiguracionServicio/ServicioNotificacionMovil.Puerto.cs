namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio
{
    public partial class ServicioNotificacionMovil
    {
        /// <summary>TCP port where the mobile app connects (017's server).</summary>
        public int Puerto_Comm_Dispositivos { get; set; } = 59999;
    }
}
