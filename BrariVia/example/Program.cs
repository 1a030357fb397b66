namespace BrariViaEjemplo
{
    using System;
    using BrariVia;
    using UCBioBSP;

    /// <summary>
    /// Sets the capture qualities and a finger's enrol flag on the fingerprint component, reads
    /// them back and prints the capture event that reaches the handler through the event provider.
    /// The SDK's COM server is not registered here, so the stand-in takes its place.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            TorsaVoBSP bsp;
            try
            {
                bsp = new TorsaVoBSPClass();
            }
            catch (Exception ex)
            {
                Console.WriteLine("TorsaVoBSPClass no disponible (" + ex.GetType().Name + "), se usa TorsaVoBSPSimulado");
                bsp = new TorsaVoBSPSimulado();
            }
            bsp.OnCaptureEvent += calidad => Console.WriteLine("OnCaptureEvent: calidad " + calidad);

            bsp.SetCaptureQuality(50, 60, 40, 45);
            bsp.SetProperty_DisableFingerForEnroll(3, 1);
            Console.WriteLine("Dedo 3 deshabilitado para alta: " + bsp.GetProperty_DisableFingerForEnroll(3) + " (indexada: " + bsp.get_DisableFingerForEnroll(3) + ")");

            TorsaVoBSPSimulado simulado = bsp as TorsaVoBSPSimulado;
            if (simulado != null)
            {
                Console.WriteLine("Calidades escaneo/alta/verificacion/identificacion: " + simulado.CalidadEscaneo + "/" + simulado.CalidadAlta + "/" + simulado.CalidadVerificacion + "/" + simulado.CalidadIdentificacion);
                simulado.NotificarCaptura(72);
            }
            return 0;
        }
    }
}
