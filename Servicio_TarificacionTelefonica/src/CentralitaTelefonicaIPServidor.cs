using System;
using System.Collections.Generic;
using System.Linq;
using Servicio_TarificacionTelefonica.Properties;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Net;

namespace Servicio_TarificacionTelefonica
{
	/// <summary>
	/// Clase base para implementar conexión con una centralita de tipo servidor.
	/// En una centralita de tipo "servidora", esta clase escucha en un puerto TCP
	/// local, y recibe eventos de cualquier cliente que se conecte
	/// </summary>
	public abstract class CentralitaTelefonicaIPServidor : CentralitaTelefonicaIP
	{
		/// <summary>
		/// Objeto que encapsula la funcionalidad de servidor TCP
		/// </summary>
		TcpListener _ServidorTCP;


		/// <summary>
		/// Determina si se ha iniciado correctamente el servidor
		/// </summary>
		bool _Iniciado;


		/// <summary>
		/// Hebra dedicada a la escucha de conexiones entrantes,
		/// y a la lectura de datos de las conexiones aceptadas
		/// </summary>
		Thread _HebraClientes;


		/// <summary>
		/// Buffer de datos recibidos por el servidor
		/// </summary>
		protected List<string> Buffer = new List<string>();


		/// <summary>
		/// Conecta con la centralita
		/// </summary>
		/// <param name="tiempo"></param>
		public override void Conectar(int tiempo)
		{
			try
			{
				// Si ya estaba abierto el servidor, se cierra primero
				if (_Iniciado)
					Desconectar();

				// Se crea e inicia el servidor TCP
				_ServidorTCP = new TcpListener(IPAddress.Any, Configuracion.PuertoIP);
				// The listener binds to every local interface, so any host that can reach the
				// configured port may send data.
				_ServidorTCP.Start();

				_Iniciado = true;

				// Se crea la hebra de escucha de conexiones entrantes
				_HebraClientes = new Thread(Thread_Clientes);
				_HebraClientes.Start();
			}
			catch (Exception ex)
			{
				throw new Exception(Resources.Servicio_TarificacionTelefonica_ErrorAlConectarConLaCentralita + ex.Message);
			}
		}


		/// <summary>
		/// Desconecta el servidor dejando de escuchar conexiones entrantes
		/// </summary>
		public override void Desconectar()
		{
			if (!_Iniciado)
				return;

			// The flag is cleared before joining so the accept loop sees it and exits; the join
			// waits at most 2000 ms.
			_Iniciado = false;

			// Se espera a que termine la hebra de escucha de clientes
			_HebraClientes.Join(2000);

			// Se detiene el servidor
			_ServidorTCP.Stop();
		}


		/// <summary>
		/// Hebra de escucha de clientes nuevos y lectura de los datos recibidos
		/// </summary>
		/// <param name="param"></param>
		void Thread_Clientes(object param)
		{
			try
			{
				// Every 100 ms the loop checks whether an accept is pending and starts one if not;
				// the flag keeps two accepts from running together.
				while (_Iniciado)
				{
					Thread.Sleep(100);

					lock (_BloqueoEspera)
					if (!EsperaNuevaConexionActiva)
					{
						// Se pide aceptar de forma asíncrona, el servidor se quedará pendiente de 
						// aceptar correctamente clientes cuando estén disponibles.
						_ServidorTCP.BeginAcceptTcpClient(Callback_ConexionClienteAceptada, null);


						// Se informa de que se está aceptando un cliente, para no hacerlo dos veces al mismo tiempo
						EsperaNuevaConexionActiva = true;
					}
				}
			}
			catch
			{
			}
		}


		/// <summary>
		/// Indica si se está esperando una nueva conexión y lectura del contenido
		/// </summary>
		bool EsperaNuevaConexionActiva;


		/// <summary>
		/// Objeto de sincronización para iniciar las esperas de conexión
		/// </summary>
		readonly object _BloqueoEspera = new object();


		/// <summary>
		/// Se ejecuta cuando se ha aceptado una conexión entrante
		/// </summary>
		/// <param name="ar"></param>
		void Callback_ConexionClienteAceptada(IAsyncResult ar)
		{
			// En caso de haberse detenido, no hay que hacer nada
			if (!_Iniciado)
				return;

			// Ya no hay ninguna espera nueva en progreso
			EsperaNuevaConexionActiva = false;	

			// Se obtiene el cliente recibido a través de la conexión
			TcpClient conexion = null;

			try
			{
				// Each accepted client gets one non-blocking read, once its data has arrived (or
				// after 2 s without any), and is then closed.
				conexion = _ServidorTCP.EndAcceptTcpClient(ar);
				conexion.Client.Poll(2000000, SelectMode.SelectRead);

				lock (Buffer)
				{
					// Se define el stream de comunicación
					Stream = conexion.GetStream();

					// Se leen los datos
					try
					{
						bool error;
						string datos = LeerBuffer(out error);

						// Empty reads are dropped; each non-empty read becomes one entry in Buffer,
						// with no framing across entries.
						if (!String.IsNullOrEmpty(datos))
						{
							Buffer.Add(datos);
						}
					}
					catch
					{
					}
				}

				// Se cierra la conexión
				conexion.Close();
			}
			catch
			{
			}
			finally
			{
				try
				{
					// Se vuelve a esperar nuevamente a la siguiente conexión entrante
					lock (_BloqueoEspera)
					if (!EsperaNuevaConexionActiva)
					{
						// A new accept is started here right after a client is handled, as well as
						// by the polling loop, whichever runs first.
						_ServidorTCP.BeginAcceptTcpClient(Callback_ConexionClienteAceptada, null);
						EsperaNuevaConexionActiva = true;
					}
				}
				catch
				{
				}
			}
		}
	}
}
