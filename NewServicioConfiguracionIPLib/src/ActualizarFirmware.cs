using System;
using System.Net;
using System.Threading;

namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// Sends a firmware image to a terminal in a thread of its own: an HTTP POST of the image to
    /// http://DireccionIP/firmware, as the terminal's other HTTP commands. Resultado stays empty when
    /// the terminal took it, else holds the error.
    /// </summary>
    public class ActualizarFirmware
    {
        public string DireccionIP { get; set; }
        public VersionFirmware vFirmware { get; set; }
        public Thread Hebra { get; private set; }
        public string Resultado { get; private set; } = "";

        public void Run()
        {
            Hebra = new Thread(Enviar) { IsBackground = true };
            Hebra.Start();
        }

        private void Enviar()
        {
            try
            {
                if (vFirmware?.Firmware == null)
                    throw new InvalidOperationException("No hay firmware para el terminal");
                using (WebClient cliente = new WebClient())
                    cliente.UploadData(string.Format("http://{0}/firmware", DireccionIP), vFirmware.Firmware);
            }
            catch (Exception e)
            {
                Resultado = e.Message;
            }
        }
    }
}
