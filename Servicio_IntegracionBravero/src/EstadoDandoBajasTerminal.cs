/*
 * Removes from the terminal the permissions the device still holds as unprocessed, one per tick.
 * Activar logs how many are pending and starts the terminal traversal. Each OnMetodoPeriodico
 * sends one BajaPermiso request and, on an accepted reply, drops that permission from the device's
 * list. When no unprocessed permission is left, it calls CambiarEstado.
 */
using System;

namespace Servicio_IntegracionBravero
{
	class EstadoDandoBajasTerminal:EstadoDispositivo
	{
		/// <summary>
		/// Accepts only a reply of at least 7 bytes whose bytes 1 to 5 hold the delete
		/// acknowledgement code; a null or shorter reply counts as a failure.
		/// </summary>
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 7)
				return false;
			return (
				buffer[1]==(Convert.ToByte('6')) && 
				buffer[2]==(Convert.ToByte('6')) &&
				buffer[3]==(Convert.ToByte('2')) &&
				buffer[4]==(Convert.ToByte('1')) &&
				buffer[5]==(Convert.ToByte('1')));
		}
		public EstadoDandoBajasTerminal(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
			
		}
		public override void Activar()
		{
			int pendientes=Dispositivo.GetNumPermisosTerminalNoProcesados();
			Dispositivo.NotificarEvento(String.Format("Pendientes de eliminar {0} permisos",pendientes));

			Dispositivo.InitRecorridoPermisosTerminal();
		}
		public override void OnMetodoPeriodico()
		{
			kPermiso permisoTerminal=Dispositivo.GetNextPermisoTerminalNoProcesado();
			if (permisoTerminal==null)
			{
				Dispositivo.CambiarEstado();
				return;
			}
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.BajaPermiso(permisoTerminal.Identificador);

			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			// A rejected reply is only logged: the state stays and the permission is not removed
			// from the device's list.
			if (!(EsRespuestaCorrecta(reply)))
			{
				Dispositivo.NotificarError("Se ha recibido una respuesta no esperada dando permisos de baja");	
				return;
			}
			Dispositivo.NotificarEvento(String.Format("Eliminado el permiso: {0}", permisoTerminal.Identificador));	
			Dispositivo.EliminarPermisoTerminal(permisoTerminal.Identificador);
		}
		public override void Desactivar()
		{
			
		}
		
	}
}
