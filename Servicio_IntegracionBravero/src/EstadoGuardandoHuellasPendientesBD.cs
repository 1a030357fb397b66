using System;

using System.Transactions;
using System.Data.Linq;

namespace Servicio_IntegracionBravero
{
	
	/// <summary>
	/// Copies fingerprints that exist only on the terminal into the database for permissions that
	/// use a fingerprint.
	/// </summary>
	class EstadoGuardandoHuellasPendientesBD:EstadoDispositivo
	{
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 5)
				return false;
			return (
				buffer[1]==(Convert.ToByte('6')) && 
				buffer[2]==(Convert.ToByte('6')) &&
				buffer[3]==(Convert.ToByte('7')));
		}
		/// <summary>
		/// A reply longer than 7 bytes carries fingerprint data; shorter replies are a bare
		/// acknowledgement.
		/// </summary>
		private bool HayInfoHuellaTerminal(byte[] buffer)
		{
			//Si la trama es mayor de 7 es que trae información de la huella
			return (buffer.Length > 7);
		}

		public EstadoGuardandoHuellasPendientesBD(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void Activar()
		{
			Dispositivo.InitRecorridoPermisoBD();

		}
		public override void OnMetodoPeriodico()
		{
			kPermisoBD permiso=null;
			
			//Cambiamos de permiso para comprobar si ya lo tenemos en BD
			do
			{
				permiso=Dispositivo.GetNextPermisoBD();
				if (permiso==null)
				{
					//Ya no hay más permisos
					Dispositivo.NotificarEvento("Todas las huellas estan en la base de datos");
					Dispositivo.CambiarEstado();
					return;
				}
			}
			while((permiso.HuellaDisponible==true ||permiso.UsarHuella==false) );
			//Hemos encontrado un permiso usa huella y no esta en la base de datos
			//Comprobamos que exista en el terminal
			kPermiso permisoTerminal=Dispositivo.GetPermisoTerminal(permiso.Identificador);
			if (permisoTerminal == null)
			{
				//No existe el permiso en el terminal. Es imposible
				Dispositivo.NotificarError(" Hay un permiso en la base de datos que no está en el terminal");
				Dispositivo.CambiarEstadoError();
				return;
			}
			// When the terminal reports no fingerprint or an unknown one, nothing is requested and
			// the next tick moves on.
			if (permisoTerminal.DisponeHuella==kPermiso.InfoDisponibilidadHuella.Si)
			{
				//El permiso dispone de huella en el terminal y la guardamos en BD
				byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.GetHuella(permisoTerminal.Identificador);
				byte[] reply=Dispositivo.EmitirPeticion(buffer);
				if (EsRespuestaCorrecta(reply))
				{
					//Comprobamos si la trama trae información
					//En caso afirmativo , la metemos en la BD
					if(HayInfoHuellaTerminal(reply))
					{
						//Marcamos ese terminal que tiene esa huella
						Dispositivo.PermisoTerminalTieneHuella(reply);
						//Aqui como la tenemos, la metemos en la BD
						Dispositivo.GuardarHuellaBD(permisoTerminal.Identificador,reply);
						Dispositivo.NotificarEvento(String.Format("Se guarda en la base de datos la  huella relacionada con permiso ({0})",permisoTerminal.Identificador));
					}
				}
				else
				{
					Dispositivo.NotificarError("Se ha recibido una respuesta inesperada guardando las huellas del terminal en la base de datos");
					Dispositivo.CambiarEstadoError();
					return;
				}
			}
		}
		public override void Desactivar()
		{
			
		}
	}
}
