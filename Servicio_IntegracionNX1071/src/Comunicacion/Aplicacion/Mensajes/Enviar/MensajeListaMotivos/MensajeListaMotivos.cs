/*
 * Builds the motivo-list message as serialized ListaMotivos pages. The Mensaje getter first takes
 * the fixed entries from MotivoAccion.GetMotivoCodificionMarcaNuevaVersión. It then appends what
 * MotivoAccion.Convert produces for each repository entry, using a height and width of 50 and the
 * JPEG format. It maps every MotivoAccion to the flat Motivo type and splits the result into pages
 * of MAX_NUM_MOTIVOS. Every page but the last carries FinTransmision 0.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.MotivosCodificacion;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio;
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaMotivos
{
	[XmlRoot("MOTIVOS_CODIFICACION")]
	public class ListaMotivos : PGObjetoSerializableXML
	{
		[XmlArray("ListaMotivos")]
		[XmlArrayItem(typeof(Motivo), ElementName = "Motivo")]
		public List<Motivo> ListaMotivosCodificacion { get; set; }

		[XmlElement(ElementName = "FinTransmision")]
		public int FinTransmision { get; set; }

		public ListaMotivos()
		{
			ListaMotivosCodificacion = new List<Motivo>();
			FinTransmision = 1;
		}
	}

	public class Motivo
	{
		public int ID { get; set; }
		public string Texto { get; set; }
		public int Tipo { get; set; }
		public int? IdPadre { get; set; }
		public int MascaraTiposPer { get; set; }
		public int Prioridad { get; set; }
		public int PermitirVacio { get; set; }
		public string Parametros { get; set; }
		public int IconoNX0389 { get; set; }
	}

	public class MensajeListaMotivos : MensajeAEnviar
	{
		private const int MAX_NUM_MOTIVOS = 10;
		private IMotivosRepository _RepoMotivos;
		public override List<string> Mensaje
		{
			get
			{
				List<MotivoAccion> listadoMotivos = new List<MotivoAccion>();
				// Añadimos los motivos marca de cumplimiento 
				listadoMotivos.AddRange(MotivoAccion.GetMotivoCodificionMarcaNuevaVersión());

				int AnchoImagenMotivo = 50;
				int AltoImagenMotivo = 50;
				GestorImagen.TipoFormato FormatoImagenMotivo = GestorImagen.TipoFormato.Formato_Jpg;

				foreach (var motivo in _RepoMotivos.GetAll())
				{
					// Convert yields a collection, so AddRange lets one stored entry add several
					// items.
					listadoMotivos.AddRange(MotivoAccion.Convert(motivo._Motivo, AltoImagenMotivo, AnchoImagenMotivo, FormatoImagenMotivo));
				}

				// Convertir la lista de motivos a nuestro nuevo tipo específico para esta clase
				List<Motivo> motivosTransmision = new List<Motivo>();
				foreach (MotivoAccion ma in listadoMotivos)
				{
					motivosTransmision.Add(Convert(ma));
				}

				// Ahora debemos crear una lista (como mínimo) con la lista que hemos generado
				List<ListaMotivos> listadoListaMotivos = new List<ListaMotivos>();
				ListaMotivos listaMotivos = new ListaMotivos();
				foreach (Motivo ma in motivosTransmision)
				{
					// This is checked before adding, so only a page that is already full is
					// flushed. For example, 25 items give pages of 10, 10 and 5 with flags 0, 0
					// and 1.
					if (listaMotivos.ListaMotivosCodificacion.Count == MAX_NUM_MOTIVOS)
					{
						listaMotivos.FinTransmision = 0;
						listadoListaMotivos.Add(listaMotivos);
						listaMotivos = new ListaMotivos();
					}

					listaMotivos.ListaMotivosCodificacion.Add(ma);
				}
				// El FIN de transmisión siempre se tiene que poner al final del registro
				listaMotivos.FinTransmision = 1;
				// The last open page is always added with flag 1, even if it holds no items.
				listadoListaMotivos.Add(listaMotivos);

				// Serializar los elementos que hay en el listado
				List<string> resultado = new List<string>();
				foreach(ListaMotivos lm in listadoListaMotivos)
				{
					resultado.Add(lm.Serializar());
				}
				return resultado;
			}
		}
		public MensajeListaMotivos(IMotivosRepository repoMotivos)
		{
			_RepoMotivos = repoMotivos;
		}
		/// <summary>
		/// The nullable mask, priority, empty-allowed flag and icon code become 0 in the sent type,
		/// while IdPadre keeps its null so a motivo with no parent is sent without a value.
		/// </summary>
		private Motivo Convert(MotivoAccion motivoAccion)
		{
			Motivo motiv = new Motivo()
			{
				ID = motivoAccion.Identificador,
				Texto = motivoAccion.Texto,
				Tipo = motivoAccion.IdTipo,
				IdPadre = motivoAccion.IdPadre,
				MascaraTiposPer = motivoAccion.MascaraPersonal ?? 0,
				Prioridad = motivoAccion.Prioridad ?? 0,
				PermitirVacio = motivoAccion.PermitirVacio ?? 0,
				Parametros = motivoAccion.Parametros,
				IconoNX0389 = motivoAccion.IdCodigoIcono ?? 0
			};

			return motiv;
		}
	}
}
