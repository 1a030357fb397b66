/*
 * Error state with no overrides, so each call falls to the inherited EstadoDispositivo behaviour.
 */
namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// Estado de error
    /// </summary>
    class ModoError : EstadoDispositivo
    {
        public ModoError(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        {  }
    }
}
