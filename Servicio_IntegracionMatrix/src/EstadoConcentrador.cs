/*
 * Base class for the states of a Concentrador. Each state keeps the Concentrador it acts on, and
 * all states share one static NotificadorInterfaz. Subclasses implement Activar, OnMetodoPeriodico
 * and Desactivar.
 */
namespace Servicio_IntegracionMatrix
{
    public abstract class EstadoConcentrador
    {
        private Concentrador _Concentrador;
        protected static NotificadorInterfaz _Notificador;

        public Concentrador Concentrador
        {
            get { return _Concentrador; }
            set { _Concentrador = value; }
        }
        public static NotificadorInterfaz Notificador
        {
            get { return _Notificador; }
            set { _Notificador = value; }
        }
        public abstract void Activar();
        public abstract void OnMetodoPeriodico();
        public abstract void Desactivar();
    }
}
