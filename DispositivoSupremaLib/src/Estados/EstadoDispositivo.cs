/*
 * Base for device states: keeps the device a state acts on and its creation time in UTC, with
 * empty activate, periodic and deactivate hooks for subclasses to override.
 */
using System;

namespace DispositivoSupremaLib.Estados
{
    public class EstadoDispositivo
    {
        public DateTime Fecha { get { return _Fecha; } set { _Fecha = value; } }
        private DateTime _Fecha;

        /// <summary>
        /// Protected so subclasses can drive the device, as ProcesandoGrupos does.
        /// </summary>
        protected SprDispositivoBasico _Dispositivo;
        
        public EstadoDispositivo(SprDispositivoBasico dispositivo)
        {
            _Dispositivo = dispositivo;
            _Fecha = (DateTime.Now).ToUniversalTime();
        }

        public virtual void Activar() { }
        public virtual void OnMetodoPeriodico() { }
        public virtual void Desactivar() { }
    }
}
