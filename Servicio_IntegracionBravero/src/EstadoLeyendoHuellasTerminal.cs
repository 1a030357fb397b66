using System;

using System.Transactions;

using System.Data.Linq;

namespace Servicio_IntegracionBravero
{
	
	/// <summary>
	/// Finds which terminal permissions hold a fingerprint, querying only those whose state is
	/// still unknown.
	/// </summary>
	class EstadoLeyendoHuellasTerminal:EstadoDispositivo
	{
		private int _NumLecturaHuellas=0;

		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 4)
				return false;
			return 
				(buffer[1]==(Convert.ToByte('6')) && 
				buffer[2]==(Convert.ToByte('6')) &&
				buffer[3]==(Convert.ToByte('7')));
		}
		private bool HayInfoHuellaTerminal(byte[] buffer)
		{
			//Si la trama es mayor de 7 es que trae información de la huella
			return (buffer.Length > 7);
		}

		public EstadoLeyendoHuellasTerminal(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void OnMetodoPeriodico()
		{
			kPermiso permisoTerm=null;// Para saber de que permiso estamos leyendo la huella
			//Comprobamos de todos los permisos, en cuál no se ha comprobado si dispone de huella
			do
			{	
				// The walk keeps its place between ticks, so each tick handles one unknown
				// permission.
				permisoTerm=Dispositivo.GetNextPermisoTerminal();
				if (permisoTerm==null)
				{
					Dispositivo.CambiarEstado();
					return;
				}
			}
			while(permisoTerm.DisponeHuella!=kPermiso.InfoDisponibilidadHuella.Pendiente);
			Dispositivo.NotificarEvento(String.Format("Pendiene leer huella del permiso del terminal {0}",permisoTerm.Identificador));

			if (permisoTerm==null)
			{
				Dispositivo.CambiarEstado();
				return;
			}
			byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.GetHuella(permisoTerm.Identificador);
			byte[] reply=Dispositivo.EmitirPeticion(buffer);
			if (EsRespuestaCorrecta(reply))
			{
				//Comprobamos si la trama trae información
				if(HayInfoHuellaTerminal(reply))
				{
					Dispositivo.NotificarEvento(String.Format("En el terminal, el permiso ({0}) tiene asociada huella",permisoTerm.Identificador));
					
					Dispositivo.NotificarRecepcion(reply);
					
					// Updates the local permission from the reply; permissions with no fingerprint
					// stay Desconocido.
					Dispositivo.PermisoTerminalTieneHuella(reply);
					_NumLecturaHuellas++;
					return;
				}
				
				Dispositivo.NotificarEvento(String.Format("En el terminal, no hay huella relacionada con permiso ({0})",permisoTerm.Identificador));
				return;
			}
			Dispositivo.NotificarError("Se ha recibido una respuesta no esperada leyendo huellas del terminal");
			Dispositivo.CambiarEstadoError();
			return;
		}
		public override void Activar()
		{
			//Inicializamos la lectura de huellas de permisos del terminal
			Dispositivo.InitRecorridoPermisosTerminal();			
			_NumLecturaHuellas=0;
		}
		public override void Desactivar()
		{			
			Dispositivo.NotificarEvento(string.Format("Hay {0} nuevas huellas en el terminal",_NumLecturaHuellas));
		}
		
	}
	
}
