/*
 * Base for the states of a touch-screen device. Each state records when it was last activated and
 * deactivated, a reactivation interval in seconds and the device it drives, and one static message
 * builder is shared by every state. Subclasses supply OnMetodoPeriodico as the work done on each
 * tick and may extend Activar and Desactivar, which stamp UTC times.
 */
using System;
using System.Linq;

namespace Servicio_IntegracionBravero.EstadosPantallaTactil
{
    abstract class EstadoPantallaTactil
    {
        private PantallaTactil _Dispositivo;
        /// <summary>
        /// Static, so one builder assigned here serves all state instances and subclasses.
        /// </summary>
        private static ConstructorMensajes _ConstructorMensajes;

        public DateTime FechaActivar
        {
            get;
            set;
        }
        public DateTime FechaDesactivar
        {
            get;
            set;
        }
        public int NumSegundosActivacion
        {
            get;
            set;
        }
        /// <summary>
        /// Null when the interval is 0; otherwise the deactivation time plus the interval, e.g.
        /// deactivated at 10:00:00 with 600 seconds gives 10:10:00.
        /// </summary>
        public DateTime? FechaNextActivacion
        {
            get
            {
                if (NumSegundosActivacion == 0)
                {
                    return null;
                }
                return FechaDesactivar.AddSeconds(NumSegundosActivacion);
            }
        }

        public PantallaTactil Dispositivo
        {
            get
            {
                return _Dispositivo;
            }
            set
            {
                _Dispositivo = value;
            }
        }

        public static ConstructorMensajes ConstructorMensajes
        {
            get
            {
                return _ConstructorMensajes;
            }
            set
            {
                _ConstructorMensajes = value;
            }
        }
        /// <summary>
        /// Both times start at the creation instant and the interval at 0, so FechaNextActivacion
        /// is null until a subclass sets an interval.
        /// </summary>
        public EstadoPantallaTactil(PantallaTactil dispositivo)
        {
            FechaActivar = DateTime.UtcNow;
            FechaDesactivar = DateTime.UtcNow;
            Dispositivo = dispositivo;
            NumSegundosActivacion = 0;
        }
        public abstract void OnMetodoPeriodico();

        public virtual void Activar()
        {
            FechaActivar = DateTime.UtcNow;
        }
        public virtual void Desactivar()
        {
            FechaDesactivar = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns the last dot-separated part of the full type name, so a state prints as its bare
        /// class name.
        /// </summary>
        public override string ToString()
        {
            string res = base.ToString();
            string[] partes = res.Split(new char[] { '.' });
            if(partes.Count()==0)
            {
                return res;
            }
            return partes[partes.Count() - 1];

        }
    }
}
