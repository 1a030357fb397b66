/*
 * Turns a console's task-coding message into coding records for the server. The constructor copies
 * the XML root's child elements into private properties. ProcesarMensaje resolves the terminal
 * from IPTerminal, expands Resultado into coding motives and builds one SACodificacion per motive.
 * Each record carries the terminal's ID and zone, the console resource and the employee. Tipo is
 * mapped to the coded element kind through GetTipoAviso, and UUIDPresencia, when present, links
 * each record to a UUID; an unregistered terminal ends processing with a logged error.
 */
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Presencias.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System;
using System.Xml;
using PAComun;
using PAComun.Clases.NewSistemaCodificaciones;
using PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.MotivosCodificacion;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	public class MensajeCodificarTarea : MensajeRecibido
    {
		#region Propiedades

		private double Time { get; }

		private int? IDTarea { get; }
		private int? IDAvisoBD { get; }
		private int? IDMotivo { get; }
		private string Observaciones { get; }
		private int IDEmpleado { get; }
		private int? Paciente { get; }
		private int Tipo { get; } // 0 : Aviso / 1 : Parte Sonoro / 2 : Parte Visual

		private DateTime Fecha => PGUtilidades.ConvertFromUnixTimeStamp(Time);

		private string Resultado { get; }

		private string IPTerminal { get; }

		private string UUIDPresencia { get; }

		#endregion

		#region Constructores 

		public MensajeCodificarTarea(XmlDocument xml)
		{
			// Names are matched exactly; unknown elements are skipped, and a repeated element
			// overwrites the earlier value. IDEmpleado, Tipo and Time are parsed with no empty
			// check, so empty text throws FormatException, while absent elements leave them at 0.
			foreach (XmlNode nodo in xml.DocumentElement.ChildNodes)
			{
				if (nodo.Name == "IDTarea")
					IDTarea = string.IsNullOrEmpty(nodo.InnerText) ? null : (int?)int.Parse(nodo.InnerText);
				else if (nodo.Name == "IDAvisoBD")
					IDAvisoBD = string.IsNullOrEmpty(nodo.InnerText) ? null : (int?)int.Parse(nodo.InnerText);
				else if (nodo.Name == "IDMotivo")
					IDMotivo = string.IsNullOrEmpty(nodo.InnerText) ? null : (int?)int.Parse(nodo.InnerText);
				else if (nodo.Name == "Observaciones")
					Observaciones = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
				else if (nodo.Name == "IDEmpleado")
					IDEmpleado = int.Parse(nodo.InnerText);
				else if (nodo.Name == "Paciente")
					Paciente = string.IsNullOrEmpty(nodo.InnerText) ? null : (int?)int.Parse(nodo.InnerText);
				else if (nodo.Name == "Tipo")
					Tipo = int.Parse(nodo.InnerText);
				else if (nodo.Name == "Time")
					Time = double.Parse(nodo.InnerText);
				else if (nodo.Name == "Resultado")
					Resultado = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
				else if (nodo.Name == "IPTerminal")
					IPTerminal = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
				else if (nodo.Name == "UUIDPresencia")
					UUIDPresencia = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
			}
		}

		#endregion


		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
			// Leemos el terminal de la zona donde se selecciona la acción
			Terminales.Dominio.Terminal terminal = null;
			// The terminal supplies both IDTerminal and IDZona for every record; on
			// ExceptionTerminalNotFound the error is logged and the method returns before any
			// event is built.
			try
			{
				terminal = repoServicio.RepoTerminales.Get(IPTerminal);
			}
			catch (ExceptionTerminalNotFound)
			{
				repoServicio.LogEventos.MensajeError(consola.DireccionIP, consola.DireccionMAC, $"Se está tratando de ID {IDTarea} que no está registrada", "0x002911");
				return;
			}

			NewEventoCodificacionTerminal nuevaCodificacion = new NewEventoCodificacionTerminal();
			var listaSACodificaciones = MotivoAccion.GetMotivosCodificaciones(Resultado);
			foreach (SAMotivoCodificacion sACodificacionConsola in listaSACodificaciones)
			{
				var c = new SACodificacion();
				c.FechaCodificacion = Fecha;
				// A task without IDTarea is coded under identifier 0.
				c.IdentificadorQualeto = IDTarea ?? 0;
				// No es obligatorio que haya paciente
				if (Paciente.HasValue)
					c.IDPaciente = Paciente.Value;
				c.IDPersonalCodificador = IDEmpleado;
				c.IDRecursoRealizador = consola.IDRecurso;
				c.IDTerminal = terminal.ID;
				c.MotivoCodificacion = sACodificacionConsola;
				c.IDZona = terminal.IDZona;
				c.SetNotasDeVozYObservaciones(c.MotivoCodificacion?.Observaciones);
				// Miramos el tipo de aviso que estaba activo y en función de si hay UUIDPresencia, vemos si identificamos la codificación con un UUID o no
				c.Tipo = GetTipoAviso(Tipo);
				// Without a UUIDPresencia, the record's UUIDInternoAlarma is left unset; a
				// non-empty value that is not a GUID makes Guid.Parse throw.
				if (!string.IsNullOrEmpty(UUIDPresencia))
					c.UUIDInternoAlarma = Guid.Parse(UUIDPresencia);

				// Añadimos las codificaciones asociadas a este mensaje
				nuevaCodificacion.Codificaciones.Add(c);
			}

			repoServicio.EnviarEventoAlServidor(nuevaCodificacion);
		}
        #endregion

		/// <summary>
		/// Maps the console's numeric kind to the coded element type by reading the Tipo property:
		/// 0 gives Alarma, 1 gives ParteSonoro, 2 gives ParteVisual, and any other value, such as 3
		/// or -1, falls back to Alarma.
		/// </summary>
		private SACodificacion.TipoElementoCodificado GetTipoAviso(int tipoAvisoConsola)
		{
			if (Tipo == 0)
				return SACodificacion.TipoElementoCodificado.Alarma;
			else if (Tipo == 1)
				return SACodificacion.TipoElementoCodificado.ParteSonoro;
			else if (Tipo == 2)
				return SACodificacion.TipoElementoCodificado.ParteVisual;
			else
				return SACodificacion.TipoElementoCodificado.Alarma;
		}
	}
}
