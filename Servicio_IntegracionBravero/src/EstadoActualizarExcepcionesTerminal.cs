using System;

using System.Transactions;

using System.Data.Linq;

namespace Servicio_IntegracionBravero
{
	/// <summary>
	/// Syncs each database permission's access exceptions onto the terminal, one request per
	/// periodic tick; it assumes every database permission already exists on the terminal.
	/// </summary>
	class EstadoActualizarExcepcionesTerminal:EstadoDispositivo
	{
		private bool EsRespuestaCorrecta(byte[] buffer)
		{
			if (buffer == null)
				return false;
			if (buffer.Length < 7)
				return false;
			
			// Reply is accepted when characters 1 to 5 read "67311" or "67411"; byte 0 is not
			// inspected, and replies shorter than 7 bytes are rejected before any index is read.
			if ((buffer[1]==(Convert.ToByte('6')) && 
			buffer[2]==(Convert.ToByte('7')) &&
			buffer[3]==(Convert.ToByte('3')) &&
			buffer[4]==(Convert.ToByte('1')) &&
			buffer[5]==(Convert.ToByte('1'))))
				return true;

			if ((buffer[1]==(Convert.ToByte('6')) && 
			buffer[2]==(Convert.ToByte('7')) &&
			buffer[3]==(Convert.ToByte('4')) &&
			buffer[4]==(Convert.ToByte('1')) &&
			buffer[5]==(Convert.ToByte('1'))))
				return true;

			return false;
		}
		/// <summary>
		/// Moves to the next database permission; when none remain the state is left through
		/// CambiarEstado, so an empty list ends the state at once.
		/// </summary>
		private void CambiarPermisoBDProcesar()
		{
			kPermisoBD permiso = Dispositivo.GetNextPermisoBD();
			if (permiso==null)
			{
				Dispositivo.CambiarEstado();
				return;
			}
			Dispositivo.NotificarEvento(String.Format("Se procesa las excepciones de permiso ({0}) ",permiso.Identificador));
			//Hay un permiso por procesar
			kPermiso permisoTerminal=Dispositivo.GetPermisoTerminal(permiso.Identificador);
			// A permission missing from the terminal stops the whole state with an error instead
			// of being skipped.
			if (permisoTerminal == null)
			{
				Dispositivo.NotificarError("Actualizando las excepciones se ha encontrado un permiso que existe en la base de datos pero no en el terminal");
				Dispositivo.CambiarEstadoError();
				return;
			}
			//Comprobamos si existe ese permiso en la terminal
			if (permisoTerminal.GetNumExcepciones()!=permiso.GetNumExcepciones())
			{
				//Si no existen el mismo número de programadas en terminal que en BD --> Eliminamos y programamos de nuevo
				Dispositivo.NotificarEvento("No hay el mismo número de excepciones programadas en el terminal que en la base de datos.");
				// When the counts differ, all of the permission's exceptions are deleted and
				// ModificadasExcepciones switches later ticks to reprogramming them from the start
				// of the list.
				byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.EliminarExcepciones(permiso.Identificador);
				byte[] reply=Dispositivo.EmitirPeticion(buffer);
				if (!(EsRespuestaCorrecta(reply)))
				{
					Dispositivo.CambiarEstadoError();
					return;
				}
				permiso.ModificadasExcepciones=true;
				permiso.InitRecorridoExcepciones();
				// The local terminal copy is emptied only after the terminal confirms the delete,
				// so the two stay matched.
				permisoTerminal.EliminarExcepciones();
				return;
			}		
			//Hay el mismo número de excepciones
			//Lo mismo por cada excepción de la base de datos ...
			permiso.InitRecorridoExcepciones();
			// With equal counts each database exception is then checked for presence one tick at a
			// time.
			permisoTerminal.MarcarExcepcionesNoProcesadas();
		}
		public EstadoActualizarExcepcionesTerminal(kDispositivo dispositivo)
		{
			Dispositivo=dispositivo;
		}
		public override void Activar()
		{
			
			//El número de excepciones de cada permiso en BD tiene que ser el mismo que en la terminal
			Dispositivo.LeerExcepcionesAccesosBD();	
			
			// The database exceptions must be loaded before the walk starts, because
			// CambiarPermisoBDProcesar reads them right away.
			Dispositivo.InitRecorridoPermisoBD();
			CambiarPermisoBDProcesar();
			
		}
		public override void OnMetodoPeriodico()
		{
			// Relies on a current database permission having been selected by
			// CambiarPermisoBDProcesar; permisoTerminal is not rechecked for null here.
			kPermisoBD permiso=Dispositivo.GetPermisoBD();
			kPermiso permisoTerminal=Dispositivo.GetPermisoTerminal(permiso.Identificador);
			
			if (permiso.ModificadasExcepciones)
			{
				//Pasamos a programar las excepciones del permiso
				kExcepcion excepcion=permiso.GetNextExcepcion();
				if (excepcion==null)
				{
					//Si no hay mas excepciones por procesar en el permiso lo conmutamos y procesamos otro permiso
					CambiarPermisoBDProcesar();
					return;
				}

				//Programamos esa excepción en el terminal
				Dispositivo.NotificarEvento(String.Format("Se va a dar de alta una excepcion ({1}) a un permiso ({0})",permiso.Identificador,excepcion.Contenido));
				byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.AltaExcepcion(permiso.Identificador,excepcion.Contenido);
				byte[] reply=Dispositivo.EmitirPeticion(buffer);
				if (!(EsRespuestaCorrecta(reply)))
				{
					Dispositivo.NotificarError("Se ha recibido una respuesta no esperada actualizando las excepciones en el terminal");
					Dispositivo.CambiarEstadoError();
					return;
				}
				// The exception is recorded locally only after the terminal accepts it.
				permisoTerminal.Add(excepcion);

				return;
			}

		
			// Comparison mode: any single missing exception triggers a full delete and reprogram,
			// since the counts already match.
			kExcepcion exceptBD=permiso.GetNextExcepcion();
			if (exceptBD==null)
			{
				//Si no hay mas excepciones por procesar en el permiso lo conmutamos y procesamos otro permiso
				CambiarPermisoBDProcesar();
				return;
			}
			Dispositivo.NotificarEvento(String.Format("Se procesa la excepcion ({1}) de permiso en BD ({0}) ",permiso.Identificador,exceptBD.Contenido));
			
			if (!(permisoTerminal.ExisteExcepcion(exceptBD)))
			{
				//No existe esa excepcion en la terminal --> Borramos todas y programamos de nuevo todas en la terminal
				Dispositivo.NotificarEvento("No existe esa excepción en el terminal. Se eliminan todas y se programan de nuevo en el terminal.");
				byte[] buffer=global::Servicio_IntegracionBravero.ConstructorMensajes.EliminarExcepciones(permiso.Identificador);
				byte[] reply=Dispositivo.EmitirPeticion(buffer);
				if (!(EsRespuestaCorrecta(reply)))
				{
					Dispositivo.CambiarEstadoError();
					return;
				}
				permiso.ModificadasExcepciones=true;
				permiso.InitRecorridoExcepciones();
				permisoTerminal.EliminarExcepciones();
				return;
			}
			Dispositivo.NotificarEvento("La excepción ya esta programada en el terminal.");
		}
		public override void Desactivar()
		{
			
		}
		
	}
}
