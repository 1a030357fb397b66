/*
 * Reads the terminal's incidences. Activar sends InitLecturaIncidencias. Each OnMetodoPeriodico
 * then requests the next incidence and stores its content through SetIncidenciaTerminal, until the
 * end frame arrives and CambiarEstado is called. Any unexpected reply goes to CambiarEstadoError,
 * and Desactivar logs the device's count.
 */
using System;

namespace Servicio_IntegracionBravero
{
	class EstadoLeyendoIncidenciasTerminal:EstadoDispositivo
	{
		/// <summary>
		/// Accepts two reply codes in bytes 1 to 3 that differ only in byte 3 ('6' or '8'); only
		/// the '8' form can be read as the end by HayMasIncidencias.
		/// </summary>
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 5)
				return false;
			return (
				(buffer[1]==(Convert.ToByte('6')) && 
				buffer[2]==(Convert.ToByte('4')) &&
				buffer[3]==(Convert.ToByte('6'))) ||
				(buffer[1]==(Convert.ToByte('6')) && 
				buffer[2]==(Convert.ToByte('4')) &&
				buffer[3]==(Convert.ToByte('8'))));
		}
		/// <summary>
		/// A reply longer than 7 bytes always holds data. A shorter one ends the read only if bytes
		/// 1 to 5 are '6','4','8','0','0'. For example, a 7-byte reply with those bytes returns
		/// false, while the same frame with '1' in byte 4 returns true.
		/// </summary>
		private bool HayMasIncidencias(byte[] buffer)
		{
			if (buffer.Length > 7)
				return true;
			return (buffer[1]!=(Convert.ToByte('6')) || 
				buffer[2]!=(Convert.ToByte('4')) ||
				buffer[3]!=(Convert.ToByte('8')) || 
				buffer[4]!=(Convert.ToByte('0')) ||
				buffer[5]!=(Convert.ToByte('0')));
		}
		public EstadoLeyendoIncidenciasTerminal(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void OnMetodoPeriodico()
		{
			 byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.GetNextIncidencia();
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			if (EsRespuestaCorrecta(reply))
			{
				if (HayMasIncidencias(reply))
				{
					string contenido=global::Servicio_IntegracionBravero.ConstructorMensajes.GetContenido(reply);
							
					Dispositivo.SetIncidenciaTerminal(contenido.Substring(3));	//Descartamos los 3 del identificador de accesp

					return;
				}
				Dispositivo.CambiarEstado();
			}
			else
			{
				Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo las incidencias del terminal");
				Dispositivo.CambiarEstadoError();
			}
		}
		public override void Activar()
		{
			//Iniciamos la lectura de las incidencias del terminal
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.InitLecturaIncidencias();
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			if (!(EsRespuestaCorrecta(reply)))
			{
				Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo las incidencias del terminal");
				Dispositivo.CambiarEstadoError();
			}

		}
		public override void Desactivar()
		{
			int numIncidencias=Dispositivo.NumIncidenciasTerminal;
			if (numIncidencias==1)
			{
				Dispositivo.NotificarEvento(String.Format("El terminal tiene programada 1 incidencia"));
			}
			else
			{
				Dispositivo.NotificarEvento(String.Format("El terminal tiene programadas {0} incidencia",numIncidencias));
			}
		}
		
	}
}
