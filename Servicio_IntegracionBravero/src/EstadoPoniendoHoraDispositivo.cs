/*
 * Sets the terminal clock in a single tick. OnMetodoPeriodico sends PonerDispositivoHora and calls
 * CambiarEstado whatever the reply, so a failed time set is only logged and never blocks the
 * following states.
 */
using System;

namespace Servicio_IntegracionBravero
{
	class EstadoPoniendoHoraDispositivo:EstadoDispositivo
	{
		
		/// <summary>
		/// Needs at least 7 bytes, with the acknowledgement code in bytes 1 to 5.
		/// </summary>
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 7)
				return false;
			return (
				buffer[1]==(Convert.ToByte('6')) && 
				buffer[2]==(Convert.ToByte('0')) &&
				buffer[3]==(Convert.ToByte('4')) &&
				buffer[4]==(Convert.ToByte('1')) &&
				buffer[5]==(Convert.ToByte('1')));
		}		
		
		public EstadoPoniendoHoraDispositivo(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void Activar()
		{
		}
		public override void OnMetodoPeriodico()
		{
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.PonerDispositivoHora();
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			if (!(EsRespuestaCorrecta(reply)))
			{
				Dispositivo.NotificarError("No se ha podido poner el dispositivo en hora");
			}
			Dispositivo.CambiarEstado();
		}
		public override void Desactivar()
		{
		}
		
	}
}
