/*
 * Base for firmware images loaded from file: it holds the raw or decrypted bytes, a two-byte
 * version, the file creation date and the device type id found in the image. GetFirmwareFromFile
 * reads the whole file and picks the subclass by the requested type id. A constructor error or a
 * type mismatch shows a message box and yields null.
 */
using PGNucleo;
using System;
using System.IO;

namespace Servicio_IntegracionRoamAlert
{
	public abstract class Firmware
	{
		public byte[] FW { get; set; }

		protected int _Version { get; set; }

		public string Version
		{
			get
			{
				// The high byte is the major part and the low byte the minor part, each shown with
				// two digits: 0x0203 gives 02.03.
				int mayor = (_Version >> 8) & 0xFF;
				int menor = _Version & 0xFF;
				return mayor.ToString("D2") + "." + menor.ToString("D2");
			}
		}

		public DateTime CreationDate { get; set; }

		public int IdDeviceType { get; set; }

		public static Firmware GetFirmwareFromFile(string file, int idDeviceType)
		{
			byte[] contenido = null;
			using (FileStream input = new FileStream(file, FileMode.Open, FileAccess.Read))
			{
				BinaryReader binaryReader = new BinaryReader(input);
				long longitud = new FileInfo(file).Length;
				contenido = binaryReader.ReadBytes((int)longitud);
				binaryReader.Close();
				input.Close();
			}
			Firmware firmware;
			// Only type 48 uses the LPC layout; every other id is parsed as FirmwareFenbenia,
			// which can yield only 32 or 34.
			if (idDeviceType == 48)
			{
				try
				{
					firmware = new Firmware_LPC(contenido, file);
				}
				catch (Exception ex)
				{
					PGMessageBox.Error(ex.Message);
					return null;
				}
				if (firmware.IdDeviceType != idDeviceType)
				{
					PGMessageBox.Error("El firmware seleccionado no corresponde con el dispotivo");
					return null;
				}
			}
			else
			{
				try
				{
					firmware = new FirmwareFenbenia(contenido, file);
				}
				catch (Exception ex)
				{
					PGMessageBox.Error(ex.Message);
					return null;
				}
				if (firmware.IdDeviceType != idDeviceType)
				{
					PGMessageBox.Error("El firmware no corresponde con el dispositivo seleccionado");
					return null;
				}
			}
			return firmware;
		}

		protected static bool IsEncrypted(string file)
		{
			string extension = Path.GetExtension(file);
			// Only .fw in all lower or all upper case counts as encrypted; a file ending in .Fw is
			// read as plain.
			return extension == ".fw" || extension == ".FW";
		}

		protected static DateTime GetFileCreationDate(string archivo)
		{
			return File.GetCreationTime(archivo);
		}

		/// <summary>
		/// XORs byte i with the low 8 bits of 85 + i, so the key runs 85, 86, ... and wraps to 0 at
		/// i = 171; applying it twice restores the input.
		/// </summary>
		protected static byte[] DecryptFW(byte[] fw)
		{
			byte[] array = new byte[fw.Length];
			for (int i = 0; i < fw.Length; i++)
			{
				int num = 85 + i;
				array[i] = (byte)(fw[i] ^ num);
			}
			return array;
		}

		protected abstract bool CheckFW(out string errorMessage);
	}
}
