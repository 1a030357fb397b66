/*
 * Base class for the device's states, each holding the device it drives and the UTC time it was
 * created. Subclasses override the optional hooks and must supply ActualizarEstado, which chooses
 * the next state.
 */
using System;

namespace Servicio_IntegracionBravero.Dispositivos.XPass2.Estados
{
    public abstract class EstadoDispositivo
    {
        protected Dispositivo _Dispositivo;
        public DateTime Fecha { get; set; }

        /// <summary>
        /// Shared tick handling: a true result advances the device's state, and a false result puts
        /// the device into error mode.
        /// </summary>
        protected void MetodoPeriodicoComun(bool evaluacion)
        {
            if (evaluacion)
            {
                _Dispositivo.ActualizarEstado();
            }
            else
            {
                _Dispositivo.ActivarModoError();
            }
        }

        public EstadoDispositivo(Dispositivo dispositivo)
        {
            this._Dispositivo = dispositivo;
            // Stored in UTC, so Fecha records when this state object was built.
            Fecha = DateTime.Now.ToUniversalTime();
        }
        public virtual void Activar()
        {
        }
        public virtual void OnMetodoPeriodico()
        {
        }
        internal abstract void ActualizarEstado();
        public virtual void Desactivar()
        {
        }
    }
}
