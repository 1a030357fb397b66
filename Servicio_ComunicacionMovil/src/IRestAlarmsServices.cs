namespace Servicio_ComunicacionMovil
{
    /// <summary>The REST contract of the app's older HTTP link; nothing hosts it now, the TCP server calls RestAlarmsServices itself.</summary>
    public interface IRestAlarmsServices
    {
    }
}
