/*
 * Reads the permissions programmed in the terminal. Activar sends InitLecturaPermisos. Each
 * OnMetodoPeriodico then requests the next permission and passes its content to
 * SetPermisoTerminal, until the end frame arrives and CambiarEstado is called. Any unexpected
 * reply goes to CambiarEstadoError, and Desactivar logs the device's permission count.
 */
using System;

namespace Servicio_IntegracionBravero
{
	class EstadoLeyendoPermisosTerminal:EstadoDispositivo
	{
		/// <summary>
		/// Accepts two reply codes in bytes 1 to 3, '6','6','6' and '6','6','8'; the second is the
		/// one HayMasPermisos checks for the end.
		/// </summary>
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 5)
				return false;
			return (
				(buffer[1]==(Convert.ToByte('6')) && 
				buffer[2]==(Convert.ToByte('6')) &&
				buffer[3]==(Convert.ToByte('6'))) ||
				(buffer[1]==(Convert.ToByte('6')) && 
				buffer[2]==(Convert.ToByte('6')) &&
				buffer[3]==(Convert.ToByte('8'))));
		}
		/// <summary>
		/// A reply longer than 7 bytes always carries a permission. A shorter one stops the read
		/// only when bytes 1 to 5 are '6','6','8','0','0'. For example, a 7-byte reply with those
		/// bytes returns false, while one with '1' in byte 5 returns true.
		/// </summary>
		private bool HayMasPermisos(byte[] buffer)
		{
			if (buffer.Length > 7)
				return true;
			return (buffer[1]!=(Convert.ToByte('6')) || 
				buffer[2]!=(Convert.ToByte('6')) ||
				buffer[3]!=(Convert.ToByte('8')) || 
				buffer[4]!=(Convert.ToByte('0')) ||
				buffer[5]!=(Convert.ToByte('0')));
		}
		public EstadoLeyendoPermisosTerminal(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void OnMetodoPeriodico()
		{
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.GetNextPermiso();
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			if (EsRespuestaCorrecta(reply))
			{
				if (HayMasPermisos(reply))
				{
					string contenido=global::Servicio_IntegracionBravero.ConstructorMensajes.GetContenido(reply);
					Dispositivo.SetPermisoTerminal(contenido.Substring(3));	//Descartamos los 3 del identificador de accesp
					return;
				}
				Dispositivo.CambiarEstado();
			}
			else
			{
				Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo los permiso del terminal");
				Dispositivo.CambiarEstadoError();
			}
		}
		public override void Activar()
		{
			//Iniciamos la lectura de los permisos del terminal
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.InitLecturaPermisos();
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			if (!(EsRespuestaCorrecta(reply)))
			{
				Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo los permiso del terminal");
				Dispositivo.CambiarEstadoError();
			}

		}
		public override void Desactivar()
		{
			int numPermisos=Dispositivo.NumPermisosTerminal;
			if (numPermisos==1)
			{
				Dispositivo.NotificarEvento(String.Format("El terminal tiene programado 1 permiso"));
			}
			else
			{
				Dispositivo.NotificarEvento(String.Format("El terminal tiene programados {0} permisos", numPermisos));
			}
		}
		
	}
}
