using static Servicio_IntegracionRoamAlert.BusRoamAlert;
using PAComun;
using PGNucleo;

namespace Servicio_IntegracionRoamAlert.Eventos
{
    #region Eventos dirigidos a FServicioRoamAlert
    /// <summary>
    /// Carries no data; the event type alone is the request.
    /// </summary>
    public class EventoReiniciarSistemaLocalizacion : PGEvento
    {

    }
    #endregion
    #region Eventos dirigidos a FManejoProyecto
    class EventoSalir : PGEvento
    {
    }
    #endregion

    #region Eventos dirigidos a BucleRoamAlert
    /// <summary>
    /// Indica que ha pasado a estado de batería baja el tag indicado
    /// </summary>
    public class EventoBateriaBaja : PGEvento
    {
        /// <summary>
        /// Tag serial, the same kind of value the viewer shows as six hex digits.
        /// </summary>
        public uint Tag;
    }
    /// <summary>
    /// Un tag se ha encendido
    /// </summary>
    public class EventoTagEnCampo : PGEvento
    {
        /// <summary>
        /// Both event classes carry the summary "Un tag se ha encendido"; this one has no IdTag or
        /// IdPersona.
        /// </summary>
        public uint Tag;
        public uint Receiver;
    }

    /// <summary>
    /// Un tag se ha encendido
    /// </summary>
    public class EventoTagEnCampoUHF : PGEvento
    {
        public uint Tag;
        public int IdTag;
        public uint Receiver;
        public int IdPersona;
    }
    #endregion
}
