/*
 * Lets worker code update the service window. Each method forwards its call to the form through
 * Invoke, so the grid change runs on the form's UI thread while the caller waits. Every method
 * does nothing while FService is null. WriteMessage instead prints a timestamped line to the
 * console.
 */
using PAComun;
using PGNucleo;
using System;
using System.Windows.Forms;

namespace Servicio_IntegracionZKTecoProfaceX
{
    public class ZKTecoNotificationInterface
    {
        public FServicio_IntegracionZKTecoProfaceX FService { get; set;}

        public void DeleteDevice(int id)
        {
            if (FService != null)
                FService.Invoke(new Action(() =>
                {
                    FService.DeleteDevice(id);
                }));
        }

        public void NotifyDeviceStatus(int id, string serialNumber, string mac, string ip, string fw, string status)
        {
            if (FService != null)
                FService.Invoke(new Action(() =>
                {
                    FService.SetDeviceInfo(id, serialNumber, mac, ip, fw, status);

                }));

        }

        public void NotifyDeviceLastComm(int id, DateTime lastComm)
        {
            if (FService != null)
                FService.Invoke(new Action(() =>
                {
                    FService.SetDeviceLastComm(id, lastComm);

                }));

        }

        /// <summary>
        /// Null or empty messages are dropped. Messages longer than 300 characters are cut to 300
        /// and followed by "...", so no more than 303 characters reach the log.
        /// </summary>
        public void MessageLog(string serialNumber, string message, FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog tipo = FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.INFO)
        {
            if(string.IsNullOrEmpty(message)) return;
            if(message.Length > 300)
            {
                message = message.Substring(0, 300);
                message += "...";
            }
            if (FService != null)
                FService.Invoke(new Action(() =>
                {
                    FService.SetEvent(serialNumber, message, tipo);
                }));
        }

        public virtual void WriteMessage(int idDevice, string MacAddress, string direccionIP, string texto)
        {

            DateTime dt = DateTime.Now;
            // Arguments 2 to 5 form an hours:minutes:seconds:milliseconds prefix. For example,
            // 9:05:03.042 prints as 09:05:03:042.
            string CadenaLog = string.Format("{2:00}:{3:00}:{4:00}:{5:000} Dispositivo {0}: {1}", idDevice, texto, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);

            Console.WriteLine(CadenaLog);
        }
    }
}
