/*
 * Builds the patient-list message for one terminal. The Mensaje getter keeps the repository
 * patients whose IDTerminal equals the ID given to the constructor, maps each to InfoPaciente, and
 * places them all in a single ListaPacientes tagged with the terminal IP. Unlike the other lists
 * it does not page, so every matching patient goes into one serialized string. FinTransmision
 * depends only on the reply flag: 0 for a reply, 1 otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Servicio_IntegracionNX1071.Pacientes.Dominio;
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaPacientes
{

	[XmlRoot("PACIENTES_TERMINAL")]
	public class ListaPacientes : PGObjetoSerializableXML
	{
		// Propiedades
		[XmlElement(ElementName = "IP")]
		public string DireccionIP { get; set; }

		[XmlArray("ListaPacientes")]
		[XmlArrayItem(typeof(InfoPaciente), ElementName = "Paciente")]
		public List<InfoPaciente> Pacientes { get; set; }

		[XmlElement(ElementName = "FinTransmision")]
		public int FinTransmision { get; set; }

		// Constructores
		public ListaPacientes()
		{
			Pacientes = new List<InfoPaciente>();
			FinTransmision = 1;
		}
		/// <summary>
		/// Chains to the parameterless constructor, so the list and the FinTransmision default
		/// exist before the IP is set.
		/// </summary>
		public ListaPacientes(string direccionIP) : this()
		{
			DireccionIP = direccionIP;
		}
	}

	public class InfoPaciente
	{
		// Propiedades
		public int ID { get; set; }
		public string Nombre { get; set; }
		public string Cama { get; set; }
		public string Informacion { get; set; }

		// Constrcutores
		public static InfoPaciente Convert(Paciente paciente)
		{
			InfoPaciente pac = new InfoPaciente();
			pac.ID = paciente.ID;
			pac.Cama = paciente.Cama;
			pac.Informacion = paciente.Informacion;
			pac.Nombre = paciente.Nombre;
			return pac;
		}
	}

	public class MensajeListaPacientes : MensajeAEnviar
	{
		private IPacientesRepository _Repo;
		private int _IdTerminal;
		private string _DireccionIPTerminal;
		private bool _EsMensajeRespuesta = false;


		// Constructor
		public MensajeListaPacientes(IPacientesRepository repo, int idTerminal, string ipTerminal, bool esMensajeRespuesta)
		{
			_Repo = repo;
			_DireccionIPTerminal = ipTerminal;
			_IdTerminal = idTerminal;
			_EsMensajeRespuesta = esMensajeRespuesta;
		}

		// Propiedades
		public override List<string> Mensaje
		{
			get
			{
				// Creamos la lista con los parámetros apropiados
				ListaPacientes listaPacientes = new ListaPacientes(_DireccionIPTerminal);
				// The wrapping list holds the same instance that the loop fills, so the
				// serialization loop below always returns exactly one string.
				List<ListaPacientes> listaListaPacientes = new List<ListaPacientes>() { listaPacientes };

				foreach (Paciente paciente in _Repo.GetAll().Where(x => x.IDTerminal == _IdTerminal))
				{
					listaPacientes.Pacientes.Add(InfoPaciente.Convert(paciente));
				}

				// En función de si es mensaje de respuesta o no, ponemos el valor en el FIN_TRANSMISION
				if (_EsMensajeRespuesta)
					listaPacientes.FinTransmision = 0;
				else
					listaPacientes.FinTransmision = 1;

				// Serializar los elementos que hay en el listado
				List<string> resultado = new List<string>();
				foreach (ListaPacientes lm in listaListaPacientes)
				{
					resultado.Add(lm.Serializar());
				}
				return resultado;


			}
		}
	}
}
