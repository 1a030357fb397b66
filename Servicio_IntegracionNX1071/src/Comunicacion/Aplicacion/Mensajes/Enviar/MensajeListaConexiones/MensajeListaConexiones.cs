/*
 * Builds the connection-list message for one console as one or more serialized ListaConexiones
 * pages. The Mensaje getter walks the principal terminals, then the reserve terminals, then the
 * console IPs, tagging their entries with TipoConexion 1, 2 and 3. It opens a new page whenever
 * the current one already holds MAX_NUM_CONEXIONES entries. The constructor keeps the list
 * references as given, so each read of Mensaje reflects their contents at that moment.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas;
using Servicio_IntegracionNX1071.Terminales;
using Servicio_IntegracionNX1071.Terminales.Dominio;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaConexiones
{
    public class MensajeListaConexiones : MensajeAEnviar
    {
		/// <summary>
		/// Número maximo de entradas en el vector Conexiones del mensaje.
		/// en caso de superar este número enviariamos varios mensajes
		/// </summary>
		private const int MAX_NUM_CONEXIONES = 10;

		private List<Terminal> _LPrincipales;
		private List<Terminal> _LReservas;
		private Dictionary<int, string> _LConsolas;
		private string IP;

		public override List<string> Mensaje
        {
			get
            {
				//Rellenamos el mensaje
				List<ListaConexiones> listaConexiones = new List<ListaConexiones>();
				ListaConexiones listaConexionesMen = new ListaConexiones();
				foreach (Terminal term in _LPrincipales)
				{
					// The size check runs before adding, so a full page is flushed only when
					// another entry arrives, and exactly 10 entries leave no empty trailing page;
					// 23 entries give pages of 10, 10 and 3 with flags 0, 0 and 1.
					if (listaConexionesMen.Conexiones.Count == MAX_NUM_CONEXIONES)
					{
						listaConexionesMen.FinTransmision = 0;
						listaConexiones.Add(listaConexionesMen);
						listaConexionesMen = new ListaConexiones();
					}

					Conexion conexion = new Conexion();
					conexion.IP = term.IP;
					// Nombre takes the terminal's Zona; console entries further down get an empty
					// name instead.
					conexion.Nombre = term.Zona;
					conexion.TipoConexion = 1;
					listaConexionesMen.Conexiones.Add(conexion);
				}
				foreach (Terminal term in _LReservas)
				{
					if (listaConexionesMen.Conexiones.Count == MAX_NUM_CONEXIONES)
					{
						listaConexionesMen.FinTransmision = 0;
						listaConexiones.Add(listaConexionesMen);
						listaConexionesMen = new ListaConexiones();
					}

					Conexion conexion = new Conexion();
					conexion.IP = term.IP;
					conexion.Nombre = term.Zona;
					conexion.TipoConexion = 2;
					listaConexionesMen.Conexiones.Add(conexion);
				}
				foreach (KeyValuePair<int, string> consola in _LConsolas)
				{
					// The console whose IP was passed to the constructor is left out of its own
					// list, and a skipped entry does not count toward the page size.
					if (consola.Value == IP)
						continue;

					if (listaConexionesMen.Conexiones.Count == MAX_NUM_CONEXIONES)
					{
						listaConexionesMen.FinTransmision = 0;
						listaConexiones.Add(listaConexionesMen);
						listaConexionesMen = new ListaConexiones();
					}

					Conexion conexion = new Conexion();
					conexion.IP = consola.Value;
					conexion.Nombre = "";
					conexion.TipoConexion = 3;
					listaConexionesMen.Conexiones.Add(conexion);
				}
				// The open page is always added last with flag 1, so empty inputs still produce
				// one page with no entries.
				listaConexionesMen.FinTransmision = 1;
				listaConexiones.Add(listaConexionesMen);

				List<string> mensajesRet = new List<string>();
				foreach (ListaConexiones mensaje in listaConexiones)
				{
					mensajesRet.Add(mensaje.Serializar());
				}

				return mensajesRet;
			}
        }

        #region Constructors
        public MensajeListaConexiones(string IPConsola, List<Terminal> lPrincipales, List<Terminal> lReserva, Dictionary<int, string> lConsolas)
        {
            _LPrincipales = lPrincipales;
            _LReservas = lReserva;
            _LConsolas = lConsolas;
			IP = IPConsola;
        }
		#endregion
	}
}
