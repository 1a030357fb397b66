using System;
using Servicio_TarificacionTelefonica.Properties;
using System.Net.Sockets;
using System.IO;

namespace Servicio_TarificacionTelefonica
{
	/// <summary>
	/// Clase base para implementar conexión con una centralita via socket en modo cliente.
	/// En una centralita "cliente", esta clase se liga a una dirección ip y puerto determinada,
	/// iniciando la conexión a nivel IP.
	/// </summary>
	public abstract class CentralitaTelefonicaIPCliente : CentralitaTelefonicaIP
	{
		/// <summary>
		/// Conexión con la centralita que debe mantenerse abierta desde que se inicia
		/// la transmisión de eventos, hasta que se detiene.
		/// </summary>
		protected TcpClient Conexion;

		/// <summary>
		/// Se conecta a la centralita.
		/// </summary>
		public override void Conectar(int tiempo)
		{
			// Creación de la conexión de red
			Conexion = new TcpClient();

			try
			{
				// The socket is created before the connect attempt, so the field holds a new
				// unconnected client even when this throws.
				Conexion.Connect(Configuracion.DireccionIP, Configuracion.PuertoIP);

				Stream = Conexion.GetStream();

				// Reads on this stream give up after 500 ms instead of waiting forever for the
				// switchboard.
				Stream.ReadTimeout = 500;
			}
			catch (Exception ex)
			{
				// Only the message of the original exception is kept; its type and stack are lost
				// to callers.
				throw new Exception(ex.Message);
			}
		}

		/// <summary>
		/// Se desconecta de la centralita
		/// </summary>
		public override void Desconectar()
		{
			if (Conexion.Connected)
			{
				if (Conexion.Client != null)
					Conexion.Client.Close();

				Conexion.Close();
			}
		}
	}
}
