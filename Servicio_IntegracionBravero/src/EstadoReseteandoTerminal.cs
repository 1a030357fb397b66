/*
 * Resets the terminal and waits for it to come back. Activar sends one UDP datagram, built by
 * ResetearTerminal from the device's MAC address, to port 2000 of the device's IP. Each later tick
 * pings that IP until a reply arrives, then calls CambiarEstado.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Servicio_IntegracionBravero
{
	class EstadoReseteandoTerminal:EstadoDispositivo
	{
		//---------------------------------------------------------------------
		public EstadoReseteandoTerminal(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		//---------------------------------------------------------------------
		public override void Activar()
		{		
			const int DiscoverPort = 2000;
			// Socket UDP para enviar la orden de reset al terminal
			using(Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				socket.SendTo(global::Servicio_IntegracionBravero.ConstructorMensajes.ResetearTerminal(Dispositivo.DireccionMAC),new IPEndPoint(IPAddress.Parse(Dispositivo.DireccionIP),DiscoverPort));
				//Cerramos el socket
				socket.Close();
				Dispositivo.NotificarEvento("Reset de terminal");
			}			
		}
		//---------------------------------------------------------------------
		public override void OnMetodoPeriodico()
		{
			//Mandamos un ping hasta que sea correcto
			using(Ping ping= new Ping())
			{
				// Each ping waits at most 500 ms. Any status other than Success, including a
				// timeout, only logs a message and keeps this state for the next tick.
				PingReply pingReply=ping.Send(Dispositivo.DireccionIP,500);
				if (pingReply.Status == IPStatus.Success)
				{
					//Indicamos que vamos a ir a la conexión
					Dispositivo.CambiarEstado();
					return;
				}
				Dispositivo.NotificarEvento("No hay respuesta al ping");
			}
		}
		//---------------------------------------------------------------------
		public override void Desactivar()
		{
		}
		
	}
}
