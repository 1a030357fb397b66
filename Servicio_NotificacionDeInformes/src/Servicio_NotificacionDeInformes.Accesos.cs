namespace Servicio_NotificacionDeInformes
{
    public partial class Servicio_NotificacionDeInformes
    {
        /// <summary>
        /// The access reports. Lost: only this name and the access-report log text of
        /// EnviarInforme(PGConfiguracionNucleo, …) remain, so it does nothing (see README).
        /// </summary>
        private void ProcesarEnvioInformesAccesos()
        {
        }
    }
}
