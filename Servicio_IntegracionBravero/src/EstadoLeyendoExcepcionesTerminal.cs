using System;

using System.Transactions;

using System.Data.Linq;

namespace Servicio_IntegracionBravero
{
	/// <summary>
	/// Reads each terminal permission's exceptions, walking permissions in step with the terminal's
	/// own cursor.
	/// </summary>
	class EstadoLeyendoExcepcionesTerminal:EstadoDispositivo
	{
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			// Like the other states, this checks for null and length before indexing the
			// reply.
			if (buffer == null || buffer.Length < 4)
				return false;
			return ((buffer[1]==(Convert.ToByte('6')) && 
			buffer[2]==(Convert.ToByte('7')) &&
			buffer[3]==(Convert.ToByte('6'))) ||
			(buffer[1]==(Convert.ToByte('6')) && 
			buffer[2]==(Convert.ToByte('7')) &&
			buffer[3]==(Convert.ToByte('9'))));
		}
		private bool HayMasExcepciones(byte[] buffer)
		{
			//Si el mensaje son acks existen más permisos
			if (!(buffer[1]==(Convert.ToByte('6')) && 
			buffer[2]==(Convert.ToByte('7')) &&
			buffer[3]==(Convert.ToByte('9'))))
				return true;

			//Si los acks vienen con el end en 1 quiere decir que tiene huella y existen más permisos
			if (buffer == null)						//0==hay más permisos y 1 ==no hay mas permisos
				return false;
			if (buffer.Length < 8)
				return false;
			// The last test uses a non-short-circuit | where the others use ||; with bool operands
			// the result is unchanged.
			return (buffer[4]!=(Convert.ToByte('0')) ||
					buffer[5]!=(Convert.ToByte('0')) |
					buffer[6]!=(Convert.ToByte(3)));
		}
	
		
		public EstadoLeyendoExcepcionesTerminal(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		
		public override void OnMetodoPeriodico()
		{
			//Cojemos el permiso y vamos leyendo sus permisos
			kPermiso terminalPermiso=Dispositivo.GetPermisoTerminal();
			if (terminalPermiso==null)
			{
				Dispositivo.NotificarError("Situaciòn imposible al leer las excepciones del terminal");
				Dispositivo.CambiarEstadoError();
				return;
			}
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.GetNextExcepcion(terminalPermiso.Identificador);
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			if (EsRespuestaCorrecta(reply))
			{
				if (HayMasExcepciones(reply))
				{
					string contenido=global::Servicio_IntegracionBravero.ConstructorMensajes.GetContenido(reply);
					// The first 3 characters of the content are dropped before it is stored.
					Dispositivo.SetExcepcionTerminal(contenido.Substring(3));	//Descartamos los 3 del identificador de accesp
					return;
				}
				//No hay mas excepciones en el terminal. Mostramos por consola
				Dispositivo.NotificarEvento(String.Format("En el terminal , el permiso ({0}) tiene programadas {1} excepciones ",terminalPermiso.Identificador,terminalPermiso.GetNumExcepciones()));
				terminalPermiso=Dispositivo.GetNextPermisoTerminal();
				if (terminalPermiso==null)
				{
					Dispositivo.CambiarEstado();
					return;
				}
				//Seguimos pidiendo las excepciones. El terminal cambia de permiso
				buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.InitLecturaExcepciones();
				reply=Dispositivo.EmitirPeticion(buffer);
				if (!(EsRespuestaCorrecta(reply)))
				{
					Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo excepciones del terminal");
					Dispositivo.CambiarEstadoError();
					return;
				}
			}
			else
			{
				Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo excepciones del terminal");
				Dispositivo.CambiarEstadoError();
				return;
			}
			
		}
		public override void Activar()
		{
			//Iniciamos la lectura de las excepciones del terminal
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.InitLecturaExcepciones();
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			if (!(EsRespuestaCorrecta(reply)))
			{
				Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo excepciones del terminal");
				Dispositivo.CambiarEstadoError();
				return;
			}
			Dispositivo.InitRecorridoPermisosTerminal();
			//Si no existe ningún permiso en el terminal nos salimos para evitar problemas
			if (Dispositivo.GetNextPermisoTerminal()==null)
			{
				Dispositivo.NotificarEvento("No se lee ninguna excepcion. El terminal no tiene programados permisos");
				Dispositivo.CambiarEstado();
			}
		}
		public override void Desactivar()
		{
			
		}
		
		
	}
}
