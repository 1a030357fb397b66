/*
 * Builds the byte frames sent to bus devices, and sends nothing itself. Each frame begins with its
 * total length and then a command byte; the third byte holds the device address or 0. Serial
 * numbers take three bytes, high byte first. Frames that carry a rolling counter pack it into the
 * top two bits of the command byte.
 */
namespace Servicio_IntegracionRoamAlert
{
	internal static class Mensajes
	{
		internal static byte[] MensajeTestNode(uint nSerie, int contador)
		{
			// Counter and command share one byte: contador 1 with command 3 gives 0x43. Only the
			// low two bits of contador survive the cast, so 5 gives the same byte as 1.
			byte contadorYComando = (byte)((contador << 6) | 3);
			return new byte[6]
			{
				6,
				contadorYComando,
				0,
				(byte)((nSerie >> 16) & 0xFF),
				(byte)((nSerie >> 8) & 0xFF),
				(byte)(nSerie & 0xFF)
			};
		}

		internal static byte[] MensajeAsignarDireccion(uint nSerie, int contador, byte direccion)
		{
			byte contadorYComando = (byte)((contador << 6) | 2);
			return new byte[6]
			{
				6,
				contadorYComando,
				direccion,
				(byte)((nSerie >> 16) & 0xFF),
				(byte)((nSerie >> 8) & 0xFF),
				(byte)(nSerie & 0xFF)
			};
		}

		internal static byte[] MensajeACK(int contador, byte direccion)
		{
			byte contadorYComando = (byte)((contador << 6) | 7);
			return new byte[3] { 3, contadorYComando, direccion };
		}

		internal static byte[] MensajeDataReqReceiver(int contador, byte direccion)
		{
			byte contadorYComando = (byte)((contador << 6) | 46);
			return new byte[5] { 5, contadorYComando, direccion, 194, 128 };
		}

		internal static byte[] MensajeDataReqDoorCon(int contador, byte direccion)
		{
			byte contadorYComando = (byte)((contador << 6) | 0xA);
			return new byte[6] { 6, contadorYComando, direccion, 129, 128, 0 };
		}

		internal static byte[] MensajeActivarReleDoorController(int contador, byte direccion)
		{
			byte contadorYComando = (byte)((contador << 6) | 0xA);
			return new byte[13]
			{
				13,
				contadorYComando,
				direccion,
				131,
				128,
				192,
				6,
				38,
				1,
				1,
				244,
				0,
				0
			};
		}

		/// <summary>
		/// The output number is added to 35, so nSalida 1 selects 36; the deactivate frame below
		/// keeps that byte and changes only the trailing fields.
		/// </summary>
		internal static byte[] MensajeActivarReleNX0360(int contador, byte direccion, int nSalida)
		{
			byte contadorYComando = (byte)((contador << 6) | 0xA);
			return new byte[13]
			{
				13,
				contadorYComando,
				direccion,
				128,
				128,
				192,
				6,
				(byte)(35 + nSalida),
				1,
				19,
				136,
				0,
				0
			};
		}

		internal static byte[] MensajeDesactivarReleNX0360(int contador, byte direccion, int nSalida)
		{
			byte contadorYComando = (byte)((contador << 6) | 0xA);
			return new byte[13]
			{
				13,
				contadorYComando,
				direccion,
				128,
				128,
				192,
				6,
				(byte)(35 + nSalida),
				0,
				0,
				0,
				0,
				1
			};
		}

		/// <summary>
		/// The command byte is fixed, with no counter. Byte 6 is the size in whole KiB times 9, cut
		/// to one byte: 32768 bytes gives 288, sent as 32. Bytes 7 and 8 carry the low 16 bits of
		/// the size, and the CRC is 16 bits; both are sent high byte first.
		/// </summary>
		internal static byte[] MensajeInicioActualizarFWNX0950(uint nSerie, int sizeFile, int CrcFicheroFW, byte version, byte subVersion)
		{
			return new byte[13]
			{
				13,
				33,
				0,
				(byte)((nSerie >> 16) & 0xFF),
				(byte)((nSerie >> 8) & 0xFF),
				(byte)(nSerie & 0xFF),
				(byte)((sizeFile / 1024) * 9),
				(byte)((sizeFile >> 8) & 0xFF),
				(byte)(sizeFile & 0xFF),
				(byte)((CrcFicheroFW >> 8) & 0xFF),
				(byte)(CrcFicheroFW & 0xFF),
				version,
				subVersion
			};
		}

		internal static byte[] MensajeActualizarFWNX0950_Sector1K(uint nSerie, byte nMensaje, int CrcTrozoFichero)
		{
			return new byte[9]
			{
				9,
				35,
				0,
				(byte)((nSerie >> 16) & 0xFF),
				(byte)((nSerie >> 8) & 0xFF),
				(byte)(nSerie & 0xFF),
				nMensaje,
				(byte)((CrcTrozoFichero >> 8) & 0xFF),
				(byte)(CrcTrozoFichero & 0xFF)
			};
		}

		/// <summary>
		/// 137 bytes: a 9-byte header plus 128 data bytes copied from the start of bloque, which
		/// must hold at least 128; paquetesFaltan is cut to one byte.
		/// </summary>
		internal static byte[] MensajeActualizarFWNX0950_Bloque(uint nSerie, byte nMensaje, int paquetesFaltan, byte[] bloque)
		{
			byte[] mensaje = new byte[137];
			mensaje[0] = 137;
			mensaje[1] = 36;
			mensaje[2] = 0;
			mensaje[3] = (byte)((nSerie >> 16) & 0xFF);
			mensaje[4] = (byte)((nSerie >> 8) & 0xFF);
			mensaje[5] = (byte)(nSerie & 0xFF);
			mensaje[6] = nMensaje;
			mensaje[7] = (byte)paquetesFaltan;
			mensaje[8] = 0;
			for (int i = 0; i < 128; i++)
			{
				mensaje[i + 9] = bloque[i];
			}
			return mensaje;
		}

		internal static byte[] MensajeLeerConfigNX0950(int contador, byte direccion)
		{
			byte contadorYComando = (byte)((contador << 6) | 0x1F);
			return new byte[7] { 7, contadorYComando, direccion, 0, 0, 0, 0 };
		}

		/// <summary>
		/// The booleans are sent as 1 or 0; the other settings are copied as given.
		/// </summary>
		internal static byte[] MensajeEscribirConfigNX0950(uint nSerie, bool led, bool respuestaRS485, byte filtroRSSI, byte tRespuesta, byte timeout, byte protocolo)
		{
			return new byte[13]
			{
				13,
				31,
				0,
				(byte)((nSerie >> 16) & 0xFF),
				(byte)((nSerie >> 8) & 0xFF),
				(byte)(nSerie & 0xFF),
				1,
				led ? ((byte)1) : ((byte)0),
				respuestaRS485 ? ((byte)1) : ((byte)0),
				filtroRSSI,
				tRespuesta,
				timeout,
				protocolo
			};
		}

		internal static byte[] MensajeGetTensionBusNX0950(byte direccion)
		{
			return new byte[6] { 6, 28, direccion, 0, 0, 0 };
		}

		/// <summary>
		/// The offset is little-endian, unlike in the NX0950 frames, and byte 6 counts 4-byte
		/// words, so a 64-byte block gives 16. The length byte wraps when bloque exceeds 248 bytes.
		/// </summary>
		internal static byte[] MensajeUpdateBloqueSectorNX036x(byte direccion, int offset, byte[] bloque)
		{
			byte[] mensaje = new byte[7 + bloque.Length];
			mensaje[0] = (byte)(7 + bloque.Length);
			mensaje[1] = 52;
			mensaje[2] = direccion;
			mensaje[3] = 88;
			mensaje[4] = (byte)(offset & 0xFF);
			mensaje[5] = (byte)((offset >> 8) & 0xFF);
			mensaje[6] = (byte)(bloque.Length / 4);
			for (int i = 0; i < bloque.Length; i++)
			{
				mensaje[7 + i] = bloque[i];
			}
			return mensaje;
		}

		/// <summary>
		/// Uses the same command and subcommand as a block write, but with a word count of 0
		/// followed by the expected 16-bit CRC, low byte first.
		/// </summary>
		internal static byte[] MensajePedirCRCFirmwareNX036x(byte direccion, int offset, uint crc)
		{
			return new byte[9]
			{
				9,
				52,
				direccion,
				88,
				(byte)(offset & 0xFF),
				(byte)((offset >> 8) & 0xFF),
				0,
				(byte)(crc & 0xFF),
				(byte)((crc >> 8) & 0xFF)
			};
		}

		/// <summary>
		/// The check and update frames differ only in byte 4, which is 3 or 1; both send the full
		/// 32-bit length, low byte first.
		/// </summary>
		internal static byte[] MensajeCheckFirmwareNX036x(byte direccion, int longitudFW)
		{
			return new byte[9]
			{
				9,
				52,
				direccion,
				89,
				3,
				(byte)(longitudFW & 0xFF),
				(byte)((longitudFW >> 8) & 0xFF),
				(byte)((longitudFW >> 16) & 0xFF),
				(byte)((longitudFW >> 24) & 0xFF)
			};
		}

		internal static byte[] MensajeUpdateFirmwareNX036x(byte direccion, int longitudFW)
		{
			return new byte[9]
			{
				9,
				52,
				direccion,
				89,
				1,
				(byte)(longitudFW & 0xFF),
				(byte)((longitudFW >> 8) & 0xFF),
				(byte)((longitudFW >> 16) & 0xFF),
				(byte)((longitudFW >> 24) & 0xFF)
			};
		}

		internal static byte[] MensajeResetNX036x(byte direccion)
		{
			return new byte[6] { 6, 52, direccion, 83, 9, 32 };
		}
	}
}
