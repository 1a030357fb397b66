/*
 * Chains four states of the user synchronisation cycle, each creating its successor when
 * ActualizarEstado is called. Every state is a new object built on the same Dispositivo, so
 * anything the steps share lives on the device, not in the states.
 */
namespace Servicio_IntegracionBravero.Dispositivos.XPass2.Estados
{
    // The four states the reader cycle names and lacks, after DispositivoSupremaLib's namesakes: connect, read the reader's users,
    // read the database's users, compare them; each passes to the next in ActualizarEstado.
    public class PendienteConexion : EstadoDispositivo
    {
        public PendienteConexion(Dispositivo dispositivo) : base(dispositivo) { }

        public override void OnMetodoPeriodico()
        {
            // Only a successful connection advances the cycle; on failure the state stays, and the
            // next periodic call tries again.
            if (_Dispositivo.Conectar())
            {
                _Dispositivo.ActualizarEstado();
            }
        }

        internal override void ActualizarEstado()
        {
            _Dispositivo.Estado = new LeyendoUsuariosDispositivo(_Dispositivo);
        }
    }

    internal class LeyendoUsuariosDispositivo : EstadoDispositivo
    {
        public LeyendoUsuariosDispositivo(Dispositivo dispositivo) : base(dispositivo) { }

        public override void OnMetodoPeriodico()
        {
            // The reader's users are read through the device, and the result goes to
            // MetodoPeriodicoComun, which the three reading and processing states share.
            MetodoPeriodicoComun(_Dispositivo.LeerUsuariosDispositivo());
        }

        internal override void ActualizarEstado()
        {
            _Dispositivo.Estado = new LeyendoUsuariosBaseDatos(_Dispositivo);
        }
    }

    internal class LeyendoUsuariosBaseDatos : EstadoDispositivo
    {
        public LeyendoUsuariosBaseDatos(Dispositivo dispositivo) : base(dispositivo) { }

        public override void OnMetodoPeriodico()
        {
            MetodoPeriodicoComun(_Dispositivo.LeerUsuariosBaseDatos());
        }

        internal override void ActualizarEstado()
        {
            _Dispositivo.Estado = new ProcesandoUsuarios(_Dispositivo);
        }
    }

    internal class ProcesandoUsuarios : EstadoDispositivo
    {
        public ProcesandoUsuarios(Dispositivo dispositivo) : base(dispositivo) { }

        public override void OnMetodoPeriodico()
        {
            MetodoPeriodicoComun(_Dispositivo.ProcesarUsuarios());
        }

        internal override void ActualizarEstado()
        {
            // From here, the cycle leaves this group for ActualizarUsuariosDispositivo.
            _Dispositivo.Estado = new ActualizarUsuariosDispositivo(_Dispositivo);
        }
    }
}
