/*
 * Downloads the marks stored in the terminal, one per tick. Each OnMetodoPeriodico asks for a
 * mark, saves it through the device and then sends a delete request; a reply holding no mark calls
 * CambiarEstado. cuentaDescargas counts these loops and Desactivar logs the total.
 */
using System;

using System.Transactions;
namespace Servicio_IntegracionBravero
{
	class EstadoDescargandoMarcas:EstadoDispositivo
	{
		private int cuentaDescargas=0;
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 5)
				return false;

			return (
				(buffer[1] == Convert.ToByte('6') && buffer[2] == Convert.ToByte('8') && buffer[3] == Convert.ToByte('7')) ||
				(buffer[1] == Convert.ToByte('6') && buffer[2] == Convert.ToByte('8') && buffer[3] == Convert.ToByte('2'))							
			);
			
			
		}
		/// <summary>
		/// Treats the reply as holding a mark if any byte from index 4 up to the one before the
		/// last is not '0'; for an 8-byte reply, indices 4 to 6 are checked.
		/// </summary>
		private bool HayMasMarcas(byte[] buffer)
		{
			for(int i=4;i<buffer.Length-1;i++)
			{
				if (buffer[i]!=Convert.ToByte('0'))
					return true;

			}
			return false;
		}

		public EstadoDescargandoMarcas(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}	
		public override void Activar()
		{
		}
		public override void OnMetodoPeriodico()
		{
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.GetMarca();
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
		
			if (EsRespuestaCorrecta(reply))
			{	
				if (HayMasMarcas(reply))
				{				
					// If saving fails, the method returns before EliminarMarca is sent, so the
					// terminal is never asked to delete that mark.
					try
					{
						Dispositivo.GuardarMarcaBD(reply);
					}
					catch (Exception)
					{
						
						return;	
					}
					buffer = global::Servicio_IntegracionBravero.ConstructorMensajes.EliminarMarca();
					reply=Dispositivo.EmitirPeticion(buffer);
					if (!(EsRespuestaCorrecta(reply)))
					{
						Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo descargando marcas");
						Dispositivo.CambiarEstadoError();
					}
					cuentaDescargas++;
				}
				else
				{
					
					Dispositivo.CambiarEstado();
					
				}
					
			}
			else
			{
				Dispositivo.NotificarError("Se ha recibido una respuesta no esperada del dispositivo descargando marcas");
				Dispositivo.CambiarEstadoError();
			}
		}
		public override void Desactivar()
		{
			string mensaje=String.Format("Número de descargas {0}",cuentaDescargas);
			Dispositivo.NotificarEvento(mensaje);
		}
	}
}
