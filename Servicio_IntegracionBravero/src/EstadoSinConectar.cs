using System;

using System.Net.Sockets;

namespace Servicio_IntegracionBravero
{
	/// <summary>
	/// Tries the TCP connection on every tick.
	/// </summary>
	class EstadoSinConectar:EstadoDispositivo
	{
		public EstadoSinConectar(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void Activar()
		{
		}	
			
		public override void OnMetodoPeriodico()
		{
			try
			{
				Dispositivo.Conectar();
				//Comprobamos de nuevo el establecimiento de la conexión TCP
				if (!Dispositivo.EstaConectado())
				{
					return;
				}
				else
				{
					Dispositivo.NotificarEvento("Establecida la conexión TCP");
					
				}
			}
			catch(Exception ex)
			{
		
				Dispositivo.NotificarError("Error estableciendo la conexión TCP");
				Dispositivo.NotificarError(ex.Message);
				// Passes false to CambiarEstadoError on a connection failure, unlike the error
				// calls in the other states.
				Dispositivo.CambiarEstadoError(false);
				return;
			}
			// Reached only when EstaConectado returns true; otherwise the state is kept and the
			// connection is tried again on the next tick.
			Dispositivo.CambiarEstado();
		}
		public override void Desactivar()
		{
		}
		
	}
}
