/*
 * Forwards status and event notifications from the ZKTeco devices, including the MAC address, to
 * the service window through its Invoke, and drops them while no window is assigned.
 */
using System;
using LectorHuellaZKTecoLib;

namespace Servicio_IntegracionBravero.ZKTeco
{
    class ZKNotificadorInterfaz : ZKNotificadorInterfazBasico
    {
        public FServicioBravero Ventana { get; set; }

        public override void EstadoDispositivo(int identificador, string direccionMAC, string direccionIP, string estado)
        {
            if(Ventana != null)
            {
                Ventana.Invoke(new Action(() =>
                {
                    Ventana.SetDispositivo(identificador, direccionMAC, direccionIP, estado);
                }));
            }
        }

        public override void Escribir(int idTerminal, string direccionMAC, string direccionIP, string texto)
        {
            if (Ventana != null)
            {
                Ventana.Invoke(new Action(() =>
                {
                    // idTerminal is not passed on; the event row carries only the MAC, IP and
                    // text.
                    Ventana.SetSuceso(direccionMAC, direccionIP, texto);
                }));
            }
        }

    }
}
