using System;
using System.Text;
using Servicio_TarificacionTelefonica.Properties;
using System.Net.Sockets;
using System.IO;

namespace Servicio_TarificacionTelefonica
{
	/// <summary>
	/// Clase base para implementar la comunicación IP con una centralita
	/// </summary>
	public abstract class CentralitaTelefonicaIP : CentralitaTelefonica
	{
		/// <summary>
		/// Conexión que lleva los datos
		/// </summary>
		protected NetworkStream Stream;


		/// <summary>
		/// Obtiene el contenido disponible en el buffer (Lectura no bloqueante de los datos)
		/// </summary>
		/// <param name="error"></param>
		/// <returns></returns>
		protected string LeerBuffer(out bool error)
		{
			// A length of -1 means no target: read whatever is available now and never report an
			// error for the amount read.
			return LeerBuffer(-1, out error);
		}


		/// <summary>
		/// Lee el contenido del buffer hasta que tenga la longitud exacta indicada
		/// </summary>
		/// <param name="longitud"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		protected string LeerBuffer(int longitud, out bool error)
		{
			Byte[] data = new Byte[1024];

			String responseData = "";

			error = false;

			try
			{
				if (Stream.CanRead)
				{
					Int32 bytes = 0;

					// The loop stops as soon as the stream has nothing waiting, so a short answer
					// comes back with error set rather than blocking for the rest.
					while (Stream.DataAvailable)
					{
						Int32 longitudLectura;

						// Si la longitud se indica como -1, se leen todos los datos posibles
						if (longitud == -1)
						{
							longitudLectura = data.Length;
						}
						// Se fija el límite de la longitud a la indicada como parámetro, si es que se ha indicado una longitud concreta
						else
						{
							// The request is clipped to what is still missing, so a read never
							// goes past the requested length; e.g. 1500 asked with 1024 held gives
							// 476.
							longitudLectura = longitud - responseData.Length;

							// Pero nunca más de la longitud definida que es el máximo
							if (longitudLectura > data.Length)
								longitudLectura = data.Length;
						}

						bytes = Stream.Read(data, 0, longitudLectura);

						// En caso de que se haya leído algún byte en la última lectura, se agrega al buffer
						if (bytes > 0)
						{
							// Bytes are decoded as ASCII one chunk at a time, so one byte gives
							// one character and string length matches the byte count.
							responseData += Encoding.ASCII.GetString(data, 0, bytes);

							// Si se ha leído la longitud indicada, no se continúa esperando más datos
							if (responseData.Length == longitud)
								break;
						}
					}

					// Si se ha pedido una longitud de datos concreta, se comprueba que se ha leído correctamente
					if (longitud != -1)
					{
						error = (responseData.Length != longitud);
					}
					// En caso de no haber pedido ninguna longitud, no hay errores
					else
					{
						error = false;
					}
				}
				else
				{
					error = true;
				}

				return responseData;
			}
			catch (IOException)
			{
				error = true;
				return "";
			}
		}


		/// <summary>
		/// Lee el buffer hasta que lea la longitud indictada o cuando pasa el timeout indicado
		/// </summary>
		/// <param name="longitud"></param>
		/// <param name="timeout"></param>
		/// <param name="error"></param>
		/// <returns></returns>
		protected string LeerBuffer(int longitud, int timeout, out bool error)
		{
			string datos = "";
			DateTime t = DateTime.Now;
			
			// Se lee el buffer hasta que lea la longitud indicada o pase el tiempo determinado por el timeout
			do
			{
				// Each pass asks only for the characters still missing; the inner error is
				// overwritten below by a check on the total length.
				datos += LeerBuffer(longitud - datos.Length, out error);

				if (datos.Length >= longitud)
					break;
			}
			while ((DateTime.Now - t).TotalMilliseconds <= timeout);

			// Se comprueba el error
			error = (longitud != datos.Length);

			return datos;
		}
	}
}
