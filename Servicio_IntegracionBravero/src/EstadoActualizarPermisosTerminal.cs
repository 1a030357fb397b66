using System;

using System.Transactions;

using System.Data.Linq;

namespace Servicio_IntegracionBravero
{
	/// <summary>
	/// Brings terminal permissions in line with the database; a permission whose stored settings
	/// differ is left unprocessed so the removal state deletes it and a later pass adds it again.
	/// </summary>
	class EstadoActualizarPermisosTerminal:EstadoDispositivo
	{
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 7)
				return false;
			// A successful add is acknowledged with "66411" in characters 1 to 5.
			return(buffer[1]==(Convert.ToByte('6')) && 
			buffer[2]==(Convert.ToByte('6')) &&
			buffer[3]==(Convert.ToByte('4')) &&
			buffer[4]==(Convert.ToByte('1')) &&
			buffer[5]==(Convert.ToByte('1')));
		}
		public EstadoActualizarPermisosTerminal(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void OnMetodoPeriodico()
		{
			Dispositivo.GetIndicePermisosBDProcesar();
			// GetIndicePermisosBDProcesar is called twice, with only the second result logged.
			Dispositivo.NotificarEvento(String.Format("Se procesa {0} de {1}",Dispositivo.GetIndicePermisosBDProcesar(),Dispositivo.GetNumPermisosBD()));
			kPermisoBD permisoBD=Dispositivo.GetNextPermisoBD();
			if (permisoBD==null)
			{
				Dispositivo.NotificarEvento("No hay mas permisos que procesar en la base de datos.");
				Dispositivo.CambiarEstado();
				return;
			}
			kPermiso permisoTerminal=Dispositivo.GetPermisoTerminal(permisoBD.Identificador);
			byte[] buffer=null;
			// Permission absent from the terminal: the add message depends on fingerprint use,
			// fingerprint availability and PIN use.
			if (permisoTerminal==null)
			{
				//No existe el permiso en el terminal
				if (permisoBD.UsarHuella)
				{
					if (permisoBD.HuellaDisponible)
					{
						Dispositivo.NotificarEvento(String.Format("Alta con huella de {0}",permisoBD.Identificador));
						Binary dsHuella=Dispositivo.GetHuellaBD(permisoBD.Identificador);
						buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.AltaConHuella(permisoBD.Identificador,permisoBD.Pin,dsHuella);
					}
					else
					{
						//Es un alta con huella diferida
						buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.AltaRegistroDiferidoHuella(permisoBD.Identificador,permisoBD.Pin);
						Dispositivo.NotificarEvento(String.Format("Alta diferida de {0}",permisoBD.Identificador));
					}					
				}
				else 
				{
					if (permisoBD.UsarPin)
					{
						//Hay que dar de alta un permiso con tarjeta y pin
						buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.AltaConTarjeta(permisoBD.Identificador,permisoBD.Pin);
						Dispositivo.NotificarEvento(String.Format("Alta con tarjeta y Pin de {0}",permisoBD.Identificador));
						//Unos dispositivos si poseen la huella , otro no...
						permisoBD.DatosHuella=null;
					}
					else
					{
						//Hay que dar de alta un permiso con tarjeta
						buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.AltaConTarjeta(permisoBD.Identificador,null);
						Dispositivo.NotificarEvento(String.Format("Alta con tarjeta de {0}",permisoBD.Identificador));
						//Unos dispositivos si poseen la huella , otro no...
						permisoBD.DatosHuella=null;
					}
				}				
			}
			else
			{
				//Comprobamos que todo es correcto
				//Todos los permisos procesados tienen que quedar en estado procesado.
				permisoTerminal.Procesado=true;
				Dispositivo.NotificarEvento(String.Format("El usuario {0} se marca como procesado", permisoBD.Identificador));
				if (permisoBD.UsarHuella)
				{
					if (!(permisoTerminal.UsarHuella))
					{
						//Hay que quitar el permiso sin huella para ponerlo con huella
						permisoTerminal.Procesado=false;
						Dispositivo.NotificarEvento(String.Format("El usuario {0} pasa de no usar la huella a usarla.Proceso de Baja/Alta",permisoBD.Identificador));
					}
					else
					{
						if (permisoBD.HuellaDisponible)
						{
							// An unknown fingerprint state on the terminal counts as missing and
							// forces removal and re-adding.
							if ((permisoTerminal.DisponeHuella==kPermiso.InfoDisponibilidadHuella.No)||(permisoTerminal.DisponeHuella==kPermiso.InfoDisponibilidadHuella.Pendiente))
							{
								permisoTerminal.Procesado=false;
								Dispositivo.NotificarEvento(String.Format("El usuario {0} tiene huella en BD pero no en terminal. Proceso de Baja/Alta",permisoBD.Identificador));
							}
						}
					}
				}
				else
				{
					if (!(permisoTerminal.UsarHuella))
					{
						if(permisoBD.UsarPin)
						{
							//Los dos usan un PIN. Vetamos si el PIN tb es el mismo
							if(!(permisoTerminal.UsarPin))
							{
								//El permiso del terminal no usa PIN
								permisoTerminal.Procesado=false;
								Dispositivo.NotificarEvento(String.Format("Alta con tarjeta y Pin de {0}. Antes sin PIN",permisoBD.Identificador));
								permisoBD.DatosHuella=null;
							}
							else
							{
								if (permisoBD.Pin != permisoTerminal.Pin)
								{
									//El PIN en BD es diferente al del terminal
									permisoTerminal.Procesado=false;
									Dispositivo.NotificarEvento(String.Format("Alta con tarjeta y Pin de {0}. Cambio de PIN",permisoBD.Identificador));
									permisoBD.DatosHuella=null;
								}
							}
						}
						else
						{
							//Se quita el PIN
							if (permisoTerminal.UsarPin)
							{
								permisoTerminal.Procesado=false;
								Dispositivo.NotificarEvento(String.Format("Alta con tarjeta {0}. Se quita el PIN",permisoBD.Identificador));
								permisoBD.DatosHuella=null;
							}
						}
					}
					else
					{
						//Hay un cambio de mecanismo de fichaje en la cuenta
					//Enviamos un Baja Alta para reflejarlo
					Dispositivo.NotificarEvento(String.Format("Hay un cambio de mecanismo de fichaje en {0}",permisoBD.Identificador));
					permisoTerminal.Procesado=false;
					}
				}
				
			}
			// Only permissions absent from the terminal produce a buffer, so changed ones are
			// re-added only after removal on a later pass.
			if(buffer!=null)
			{
				Dispositivo.NotificarEvento("Se solicita un alta de un permiso");
				byte[] reply=Dispositivo.EmitirPeticion(buffer);
				if (EsRespuestaCorrecta(reply))
				{
					if (permisoTerminal==null)
					{
						kPermiso permiso=permisoBD.Get();
						Dispositivo.Set(permiso);
					}
					else
					{
						kPermiso permiso=permisoBD.Get();
						// Keeps the terminal's known fingerprint state instead of the database
						// copy's.
						permiso.DisponeHuella=permisoTerminal.DisponeHuella;
						Dispositivo.Set(permiso);
					}
				}
				else
				{
					Dispositivo.NotificarError("Se ha recibido una respuesta no esperada actualizando los permisos en el terminal");
					// A rejected add is logged and skipped; the state carries on with the next
					// permission.
					Dispositivo.NotificarError("Se procesa el siguiente permiso");
				}
			}
		}
		/// <summary>
		/// Clearing the processed marks must come before the database read and the walk, or stale
		/// marks would shield removed users from deletion.
		/// </summary>
		public override void Activar()
		{
			//Primero marcamos todos a no procesados vigilando
			Dispositivo.MarcarPermisosTerminalNoProcesados();

			//Leemos la base de datos
			Dispositivo.LeerPermisosBD();
			Dispositivo.NotificarEvento(String.Format("Leidos {0} permiso de la base de datos",Dispositivo.GetNumPermisosBD()));
		}
		public override void Desactivar()
		{
			
		}
		
	}
}
