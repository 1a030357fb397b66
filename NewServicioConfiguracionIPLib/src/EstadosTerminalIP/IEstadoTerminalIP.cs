/*
 * Abstract base for the states of an IP terminal, holding the terminal, the reason the state is
 * pending, and its creation, activation, deactivation and next scheduled activation times.
 * Subclasses supply MetodoPeriodicoExt and UDPMensajeRecibido. MetodoPeriodico runs that hook and
 * then checks whether MaxNumSegundosEstado has elapsed since activation, in which case it
 * optionally pings the terminal and either advances it or sends it to the error state. Pendiente
 * reports whether the state should run, either because a reason was set or because its periodic
 * check is due. Desactivar schedules the next check with random jitter.
 */
using System;
using System.Linq;
using static NewServicioConfiguracionIPLib.FServicioConfiguracionIP;

namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    public abstract class IEstadoTerminalIP
    {
        protected TerminalIP _Terminal;

        /************************************************************************/
        public enum TipoMotivoEstadoTerminal
        {
            /// <summary>
            /// Any value other than NoAplica makes Pendiente return true, and Desactivar resets the
            /// reason to this value.
            /// </summary>
            NoAplica = 1, // Normalmente en el estado Okey
            ComprobacionInicial,
            ComprobacionPeriodica,
            AnteCambios,
            ComprobacionManual
        }
        private TipoMotivoEstadoTerminal _MotivoEstadoTerminal = TipoMotivoEstadoTerminal.NoAplica;
        public TipoMotivoEstadoTerminal MotivoEstadoTerminal
        {
            get { return _MotivoEstadoTerminal; }
            set { _MotivoEstadoTerminal = value; }
        }

        /************************************************************************/
        public override string ToString()
        {
            // object.ToString yields the full type name, so
            // "NewServicioConfiguracionIPLib.EstadosTerminalIP.EstadoReconfigurar" becomes
            // "Reconfigurar"; every occurrence of "Estado" is removed, not only the prefix.
            return base.ToString().Split('.').Last().Replace("Estado", "");
        }
        public string strMotivoEstadoTerminal
        {
            get
            {
                switch (MotivoEstadoTerminal)
                {
                    case TipoMotivoEstadoTerminal.AnteCambios:
                        return "Se han detectado cambios";

                    case TipoMotivoEstadoTerminal.ComprobacionInicial:
                        return "Al iniciarse la aplicación";

                    case TipoMotivoEstadoTerminal.ComprobacionManual:
                        return "Forzada por el usuario";

                    case TipoMotivoEstadoTerminal.ComprobacionPeriodica:
                        return "Programación periódica";

                    case TipoMotivoEstadoTerminal.NoAplica:
                        return "";

                    default:
                        // Reached only for values cast into the enum outside its declared members.
                        return "??????????";
                }
            }
        }

        public IEstadoTerminalIP(TerminalIP terminal)
        {
            _Terminal = terminal;
            FechaCreacion = DateTime.UtcNow;
            // Subclasses may override this default; 0 disables the timeout check in
            // MetodoPeriodico.
            MaxNumSegundosEstado = 120;
            NumSegundosComprobacionPeriodica = 0;
            FechaNextActivacion = null;
        }

        protected virtual void SobrepasadoNumSegundosEstado()
        {
            if (MaxNumSegundosEstado != 0)
            {
                _Terminal.InterfazMensajeTexto(TipoMensaje.Informacion, 587220618u,
                                                    string.Format("Se ha sobrepasado el número máximo de segundos <{0}> en el estado {1}", MaxNumSegundosEstado, ToString()));

                // A ping timeout of 0 skips the ping and advances directly; otherwise a failed
                // ping sends the terminal to the error state instead of the next one.
                if (_Terminal.MaxMiliSegundosRespuestaPING != 0)
                {
                    if (_Terminal.EnviarPing())
                        CambiarEstado();
                    else
                    {
                        CambiarEstadoError("El terminal no responde a PING en el tiempo esperado");
                    }
                }
                else
                    CambiarEstado();
            }
        }
        public virtual void Activar()
        {
            FechaLastActivacion = DateTime.UtcNow;
            _Terminal.InterfazSetTerminal();
            // Cambiamos el fondo de la fila correspondiente al color del estado
            if (this is EstadoError)
                _Terminal.InterfazMensajeTexto(TipoMensaje.Error, 587220618u, string.Format("Se activa el estado {0}", ToString()));
            else
                _Terminal.InterfazMensajeTexto(TipoMensaje.Atencion, 2745190029u, string.Format("Se activa el estado {0}", ToString()));
        }
        public virtual void MetodoPeriodico()
        {
            MetodoPeriodicoExt();
            // FechaLastActivacion stays null until Activar runs. Example: activated at 10:00:00
            // with 120 seconds, the first tick at or after 10:02:00 triggers the timeout handling.
            if (FechaLastActivacion != null && MaxNumSegundosEstado != 0)
            {
                if (FechaLastActivacion.Value.AddSeconds(MaxNumSegundosEstado) <= DateTime.UtcNow)
                    SobrepasadoNumSegundosEstado();
            }
        }
        protected abstract void MetodoPeriodicoExt();
        public virtual void Desactivar()
        {
            MotivoEstadoTerminal = TipoMotivoEstadoTerminal.NoAplica;
            FechaLastDesactivacion = DateTime.UtcNow;
            if (_NumSegundosComprobacionPeriodica != 0)
            {
                Random ran = new Random(DateTime.Now.Millisecond);
                // Requires Activar to have run first, because .Value on a null activation time
                // throws. The schedule counts from the last activation, not from now. Example:
                // period 3600 gives jitter 360, so the next check is 3600 plus a value from -360
                // to 359 seconds, since Random.Next excludes its upper bound.
                FechaNextActivacion = FechaLastActivacion.Value.AddSeconds(_NumSegundosComprobacionPeriodica + ran.Next(-_MaxNumSegundosDesfasePeriodico, _MaxNumSegundosDesfasePeriodico));
            }
            _Terminal.InterfazMensajeTexto(TipoMensaje.Informacion, 2880307118u, string.Format("Se desactiva el estado {0}", ToString()));
        }
        protected void CambiarEstado()
        {
            _Terminal.CambiarSiguienteEstado();
        }
        public virtual void CambiarEstadoError(string descripcionError)
        {
            _Terminal.CambiarEstadoError(descripcionError);
        }
        public abstract void UDPMensajeRecibido(byte[] bRecepcion);

        public virtual bool Pendiente
        {
            get
            {
                // An explicit reason makes the state pending regardless of any schedule.
                if (MotivoEstadoTerminal != TipoMotivoEstadoTerminal.NoAplica)
                    return true;

                if (NumSegundosComprobacionPeriodica == 0)
                    return false;
                // A state that has never been deactivated has never run its periodic check, so the
                // check is due now; note that this getter writes both the next time and the
                // reason.
                if (FechaLastDesactivacion == null)
                {
                    FechaNextActivacion = DateTime.UtcNow;
                    MotivoEstadoTerminal = TipoMotivoEstadoTerminal.ComprobacionPeriodica;
                    return true;
                }
                if (FechaNextActivacion != null && FechaNextActivacion < DateTime.UtcNow)
                {
                    MotivoEstadoTerminal = TipoMotivoEstadoTerminal.ComprobacionPeriodica;
                    return true;
                }
                return false;
            }
        }
        public virtual string DescripcionAccion
        {
            get { return "????????"; }
        }
        public DateTime? NextComprobacionPeriodica
        {
            get
            {
                if (NumSegundosComprobacionPeriodica == 0)
                    return null;

                // Before the first activation, or while no next check has been scheduled yet, the
                // next check is reported as now. This also stores that value.
                if (FechaLastActivacion == null || FechaNextActivacion == null)
                    FechaNextActivacion = DateTime.UtcNow;
                // Times are stored in UTC and returned here in local time.
                return FechaNextActivacion.Value.ToLocalTime();
            }
        }
        public DateTime FechaCreacion { get; set; }
        public DateTime? FechaLastActivacion { get; set; }
        public DateTime? FechaLastDesactivacion { get; set; }
        public DateTime? FechaNextActivacion { get; set; }
        public int MaxNumSegundosEstado { get; set; }

        private int _NumSegundosComprobacionPeriodica;
        public int NumSegundosComprobacionPeriodica
        {
            get { return _NumSegundosComprobacionPeriodica; }
            set
            {
                _NumSegundosComprobacionPeriodica = value;
                if (_NumSegundosComprobacionPeriodica == 0) return;

                _MaxNumSegundosDesfasePeriodico = 600;
                // Jitter is 10% of the period, capped at 600 seconds, using integer division.
                // Examples: 3600 gives 360, 10000 gives 600, and 5 gives 0, so Next(0, 0) adds no
                // jitter. Setting the period to 0 returns early and leaves the previous jitter
                // unchanged.
                if (_MaxNumSegundosDesfasePeriodico > _NumSegundosComprobacionPeriodica * 10 / 100)
                    _MaxNumSegundosDesfasePeriodico = _NumSegundosComprobacionPeriodica * 10 / 100;
            }
        }
        private int _MaxNumSegundosDesfasePeriodico;

        public bool ComprobarCambioModoError()
        {
            return false;
        }
    }
}
