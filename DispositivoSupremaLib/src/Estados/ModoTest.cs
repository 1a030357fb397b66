/*
 * Test-mode state with no overrides, so each call falls to the inherited EstadoDispositivo
 * behaviour.
 */
namespace DispositivoSupremaLib.Estados
{
    using DispositivoSupremaLib;

    /// <summary>
    /// No implementado
    /// </summary>
    class ModoTest : EstadoDispositivo
    {
        public ModoTest(SprDispositivoBasico dispositivo)
            : base(dispositivo)
        { }
    } 
}
