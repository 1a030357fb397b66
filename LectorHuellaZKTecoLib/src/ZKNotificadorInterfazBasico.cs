/*
 * Console notifier. EstadoDispositivo forwards to Escribir, and both methods are virtual so a
 * subclass can redirect the output.
 */
using System;

namespace LectorHuellaZKTecoLib
{

    public class ZKNotificadorInterfazBasico
    {
        public virtual void EstadoDispositivo(int identificador, string direccionMAC, string direccionIP, string estado)
        {
            Escribir(identificador, direccionMAC, direccionIP, estado);
        }

        public virtual void Escribir(int idTerminal, string direccionMAC, string direccionIP, string texto)
        {
            var TiempoInterfaz = DateTime.Now;
            // At 9:05:03.007, device 2 with text "x" prints "09:05:03:007 Dispositivo 2: x". The
            // MAC and IP arguments are not printed.
            Console.WriteLine(string.Format("{2:00}:{3:00}:{4:00}:{5:000} Dispositivo {0}: {1}", idTerminal, texto, TiempoInterfaz.Hour, TiempoInterfaz.Minute, TiempoInterfaz.Second, TiempoInterfaz.Millisecond));
        }

    }

}
