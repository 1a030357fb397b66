/*
 * State with empty Activar and Desactivar whose periodic tick only calls ActualizarEstado on its
 * device.
 */
namespace DispositivoSupremaLib.Estados
{
    class EnReposo : EstadoDispositivo
    {
        public EnReposo(SprDispositivoBasico dispositivo) : base(dispositivo) { }
        public override void Activar() { }

        public override void OnMetodoPeriodico()
        {
            _Dispositivo.ActualizarEstado();
        }

        public override void Desactivar() { }
    }
}
