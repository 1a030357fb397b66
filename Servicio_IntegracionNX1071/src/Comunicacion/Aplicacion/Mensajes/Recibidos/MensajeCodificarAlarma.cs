/*
 * Turns a console's alarm-coding message into coding records for the server. The constructor
 * copies the child elements of the XML root into properties. ProcesarMensaje then looks up the
 * alarm by IDAlarma and expands Resultado into coding motives. It builds one SACodificacion per
 * motive, and every record shares the same date, patient, employee, console resource, terminal and
 * internal UUID. All records go out together in one NewEventoCodificacionTerminal; if the alarm is
 * not registered, an error is logged and nothing is sent.
 */
using System;
using PGNucleo;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Avisos.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;
using PAComun;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.MotivosCodificacion;
using PAComun.Clases.NewSistemaCodificaciones;
using PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeCodificarAlarma : MensajeRecibido
    {
		#region Propiedades

		public string IP { get; set; }
		public int IDAlarma { get; }
		public int ? IDAvisoBD { get; }
		public string IDInterno { get; }
		public int? IDPaciente { get; }
		public int? IDMotivo { get; }
		public string Observaciones { get; }
		public int? IDEmpleado { get; }
		public DateTime Fecha => PGUtilidades.ConvertFromUnixTimeStamp(Time);
		/// <summary>
		/// Raw timestamp behind Fecha, which converts it again on every read; it stays 0.0 when the
		/// message carries no Time element.
		/// </summary>
		private double Time = 0.0;
		public string Resultado { get; }

		#endregion

		#region Constructores

		public MensajeCodificarAlarma(XmlDocument xml)
		{
			// Element names are compared exactly, and unrecognised ones are skipped; if an element
			// repeats, the last one wins. Empty text becomes null for the optional fields, but
			// IDAlarma and Time are parsed directly, so empty or non-numeric text there throws
			// FormatException.
			foreach (XmlNode nodo in xml.DocumentElement.ChildNodes)
			{
				if (nodo.Name == "IPTerminal")
					IP = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
				else if (nodo.Name == "IDInterno")
					IDInterno = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
				else if (nodo.Name == "IDAlarma")
					IDAlarma = int.Parse(nodo.InnerText);
				else if (nodo.Name == "IDAvisoBD")
					IDAvisoBD = string.IsNullOrEmpty(nodo.InnerText) ? null : (int?)int.Parse(nodo.InnerText);
				else if (nodo.Name == "IDPaciente")
					IDPaciente = string.IsNullOrEmpty(nodo.InnerText) ? null : (int?)int.Parse(nodo.InnerText);
				else if (nodo.Name == "IDMotivo")
					IDMotivo = string.IsNullOrEmpty(nodo.InnerText) ? null : (int?)int.Parse(nodo.InnerText);
				else if (nodo.Name == "Observaciones")
					Observaciones = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
				else if (nodo.Name == "IDEmpleado")
					IDEmpleado = string.IsNullOrEmpty(nodo.InnerText) ? null : (int?)int.Parse(nodo.InnerText);
				else if (nodo.Name == "Time")
					Time = double.Parse(nodo.InnerText);
				else if (nodo.Name == "Resultado")
					Resultado = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
			}
		}
		#endregion

		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
			// Leemos la alarma de la que recibimos la codificación asociada
			Avisos.Dominio.Alarm alarma = null;
			// An unregistered alarm ends processing here, so no coding event is sent; the alarm is
			// needed only for its IDTerminal.
			try
			{
				alarma = repoServicio.RepoAvisos.GetAlarm(IDAlarma);
			}
			catch (ExceptionAlarmNotFound)
			{
				repoServicio.LogEventos.MensajeError(consola.DireccionIP, consola.DireccionMAC,
													 $"Se está tratando de codificar la alarma con ID {IDAlarma} que no está registrada", "0x001911");
				return;
			}

			NewEventoCodificacionTerminal nuevaCodificacion = new NewEventoCodificacionTerminal();
			// Añadimos las codificaciones asociadas a la alarma recibida
			var listaSACodificaciones = MotivoAccion.GetMotivosCodificaciones(Resultado);
			// Each motive yields its own record; if Resultado expands to no motives, the event is
			// still sent with nothing added here.
			foreach (SAMotivoCodificacion codificacionConsola in listaSACodificaciones)
			{
				var c = new SACodificacion();
				c.FechaCodificacion = Fecha;
				c.IdentificadorQualeto = IDAlarma;
				// Al NEW le llega el ID del paciente desde la consola
				c.IDPaciente = IDPaciente;
				// A message without IDEmpleado is coded with IDPersonalCodificador = 0.
				c.IDPersonalCodificador = IDEmpleado ?? 0;
				c.IDRecursoRealizador = consola.IDRecurso;
				c.IDTerminal = alarma.IDTerminal;
				c.MotivoCodificacion = codificacionConsola;
				c.Tipo = SACodificacion.TipoElementoCodificado.Alarma;
				// Guid.Parse throws when IDInterno is missing or is not a GUID; being inside the
				// loop, it is reached only when there is at least one motive.
				c.UUIDInternoAlarma = Guid.Parse(IDInterno);
				c.SetNotasDeVozYObservaciones(c.MotivoCodificacion?.Observaciones);
				nuevaCodificacion.Codificaciones.Add(c);
			}

			repoServicio.EnviarEventoAlServidor(nuevaCodificacion);
        }
        #endregion
    }
}
