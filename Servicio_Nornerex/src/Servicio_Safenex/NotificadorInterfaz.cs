/*
 * Passes log lines to the window through Control.Invoke, so MensajeLog and its grid changes run on
 * the window's UI thread.
 */
using System;
using BD;
using PAComun.Clases;

namespace Servicio_Safenex
{
    public class NotificadorInterfaz
    {

        public FServicio_Safenex Ventana { get; set; } = null;
        public ConfiguracionWebsockets Config { get; set; }

        public void InsertarMensajeLog(string mensaje, string de, string a)
        {
            // With no window attached, messages are dropped.
            if (Ventana == null)
                return;

            Ventana.Invoke(new Action(()=> Ventana.MensajeLog(mensaje,de,a)));
        }


        
    }




}
