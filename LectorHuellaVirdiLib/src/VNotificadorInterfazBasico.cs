/*
 * Console notifier whose methods are virtual so a subclass can redirect device messages; each line
 * is stamped with local time, e.g. "09:05:03:007 Dispositivo 4: ok".
 */
using System;

namespace LectorHuellaVirdiLib
{
    public class VNotificadorInterfazBasico
    {
        public VNotificadorInterfazBasico()
        {
		}

        public virtual void EstadoDispositivo( int identificador, string direccionIP, string estado )
        {
            // State reports go through Escribir, so overriding Escribir alone also changes them.
            Escribir( identificador, direccionIP, estado );
        }

		public virtual void Escribir( int idTerminal, string direccionIP, string texto )
        {
            DateTime d = DateTime.Now;
            string s = string.Format( "{2:00}:{3:00}:{4:00}:{5:000} Dispositivo {0}: {1}", idTerminal, texto, d.Hour, d.Minute, d.Second, d.Millisecond );
            Console.WriteLine(s);
        }
    }
}
