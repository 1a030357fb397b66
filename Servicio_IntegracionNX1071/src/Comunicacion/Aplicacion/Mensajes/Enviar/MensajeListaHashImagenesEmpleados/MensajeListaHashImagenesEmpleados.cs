/*
 * Builds the console message that lists, for employees with an image, the employee ID, a JPEG flag
 * and the image hash. Mensaje reads every employee from the repository held by InterfacesServicio,
 * asks the image repository for each hash, and collects the entries into one
 * ListaImagenesEmpleados that is serialized into a single string. A hash lookup that throws is
 * logged, and only that employee is dropped.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.Imagenes.Dominio;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Enum;
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesEmpleados
{
	public class ImagenEmpleado
	{
		// Propiedades
		public int IDPersonal { get; set; }
		public int Jpeg { get; set; }
		public string Hash { get; set; }
	}

	[XmlRoot("CONFIG_IMAGENES_PERSONAL")]
	public class ListaImagenesEmpleados : PGObjetoSerializableXML
	{
		// Propiedades
		[XmlArray("ListaImagenes")]
		[XmlArrayItem(typeof(ImagenEmpleado), ElementName = "Imagen")]
		public List<ImagenEmpleado> ListaImagenes { get; set; }

		[XmlElement(ElementName = "FinTransmision")]
		public int FinTransmision { get; set; }

		public ListaImagenesEmpleados()
		{
			// Starting with an empty, non-null list lets Mensaje add entries directly. With
			// XmlSerializer, it still yields an empty ListaImagenes element when no employee
			// qualifies.
			ListaImagenes = new List<ImagenEmpleado>();
			FinTransmision = 1;
		}
	}

	/// <summary>
	/// Sends the image hash of every employee with an image, in one message. Employees are not
	/// filtered by terminal.
	/// </summary>
	class MensajeListaHashImagenesEmpleados : MensajeAEnviar
	{
		private InterfacesServicio _Repo;

		/// <summary>
		/// These getters read through _Repo on every access, so the repositories in place when
		/// Mensaje is read are the ones used.
		/// </summary>
		private IImagenesRepository _RepoImagenes { get => _Repo.RepoImagenes; }
		private IEmpleadoRepository _RepoEmpleados { get => _Repo.RepoEmpleados; }
		private ILoggerEventos _LogEventos { get => _Repo.LogEventos; }

		// Propiedades
		public override List<string> Mensaje
		{
			get
			{
				ListaImagenesEmpleados listaImagenes = new ListaImagenesEmpleados();
				foreach (Empleado empleado in _RepoEmpleados.GetAll())
				{
					// Employees without an image are skipped.
					if (!empleado.IDImagen.HasValue || !empleado.IDImagen.HasValue)
						continue;
					ImagenEmpleado imagenTransmit = new ImagenEmpleado();

					// Obtener el hash + encriptación
                    try
                    {
						// GetHash runs before any field is set and the entry is added last, so
						// when it throws, nothing half-filled reaches the list.
						imagenTransmit.Hash = _RepoImagenes.GetHash(empleado.IDImagen.Value, TipoElementoImagen.Imagen_Empleado);
						imagenTransmit.IDPersonal = empleado.ID;
						imagenTransmit.Jpeg = 1; // El formato de las imágenes del personal son jpg, siempre
						listaImagenes.ListaImagenes.Add(imagenTransmit);
					}
					catch(Exception ex)
                    {
						_LogEventos.MensajeExcepcion("", "", "Error al enviar a la consola la imagen asociada al empleado " + empleado.Nombre, "0x000C27", ex);
					}
				}

				listaImagenes.FinTransmision = 1;

				List<string> listaHashes = new List<string>();
				// The result always holds exactly one string, however many employees there are.
				listaHashes.Add(listaImagenes.Serializar());
				return listaHashes;
			}
		}

		// Constructores
		public MensajeListaHashImagenesEmpleados(InterfacesServicio repo)
		{
			_Repo = repo;
		}

	}
}
