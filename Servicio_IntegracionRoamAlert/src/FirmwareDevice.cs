/*
 * Two firmware image formats that decrypt .fw files when needed and then validate the bytes in
 * their constructor, throwing with the validation message on failure. Firmware_LPC reads the type
 * and version from fixed offsets. FirmwareFenbenia finds a header through a pointer stored in the
 * image and derives the type id from a code in that header.
 */
using System;

namespace Servicio_IntegracionRoamAlert
{
	public class Firmware_LPC : Firmware
	{
		public Firmware_LPC()
		{
		}

		public Firmware_LPC(byte[] fw, string file)
		{
			if (IsEncrypted(file))
			{
				base.FW = DecryptFW(fw);
			}
			else
			{
				base.FW = fw;
			}
			// The length check runs before offsets 768 to 770 are read, so those reads stay in
			// range.
			if (!CheckFW(out var errorMessage))
			{
				throw new Exception(errorMessage);
			}
			base.IdDeviceType = base.FW[768];
			// The version is big-endian here: bytes 02 03 give 0x0203.
			base._Version = (ushort)((base.FW[769] << 8) + base.FW[770]);
			base.CreationDate = GetFileCreationDate(file);
		}

		protected override bool CheckFW(out string errorMessage)
		{
			errorMessage = "";
			if (base.FW.Length < 31762)
			{
				errorMessage = "La longitud del fichero de firmware no es correcta";
				return false;
			}
			return true;
		}
	}
	public class FirmwareFenbenia : Firmware
	{
		public FirmwareFenbenia()
		{
		}

		public FirmwareFenbenia(byte[] fw, string file)
		{
			if (IsEncrypted(file))
			{
				base.FW = DecryptFW(fw);
			}
			else
			{
				base.FW = fw;
			}
			if (!CheckFW(out var errorMessage))
			{
				throw new Exception(errorMessage);
			}
			base.CreationDate = GetFileCreationDate(file);
		}

		protected override bool CheckFW(out string errorMessage)
		{
			errorMessage = "";
			// The header pointer is a little-endian 32-bit value at bytes 256 to 259, rebased by
			// 3072: bytes 00 10 00 00 give 4096, so the header starts at 1024. An image shorter
			// than 260 bytes throws on these reads, before any length check.
			uint posicionCabecera = base.FW[259];
			posicionCabecera = (posicionCabecera << 8) | base.FW[258];
			posicionCabecera = (posicionCabecera << 8) | base.FW[257];
			posicionCabecera = (posicionCabecera << 8) | base.FW[256];
			posicionCabecera -= 3072;
			// Subtraction is unsigned, so a stored value below 3072 wraps to a large number and is
			// rejected here. The header reads up to posicionCabecera + 7, which this check alone does not
			// bound.
			if (posicionCabecera >= base.FW.Length)
			{
				errorMessage = "La longitud del fichero de firmware no es correcta";
				return false;
			}
			// The type code and the version are little-endian, unlike in Firmware_LPC.
			int codigoTipo = base.FW[posicionCabecera + 7] << 8 | base.FW[posicionCabecera + 6];
			if (codigoTipo == 3)
			{
				base.IdDeviceType = 32;
			}
			else if (codigoTipo == 9)
			{
				base.IdDeviceType = 34;
			}
			else
			{
				errorMessage = "El firmware no corresponde con el tipo de dispositivo";
				return false;
			}
			base._Version = (base.FW[posicionCabecera + 5] << 8) | base.FW[posicionCabecera + 4];
			// The four signature bytes at the header start must all match; a mismatch returns
			// false with errorMessage left empty.
			if (base.FW[posicionCabecera] != 78)
			{
				return false;
			}
			if (base.FW[posicionCabecera + 1] != 69)
			{
				return false;
			}
			if (base.FW[posicionCabecera + 2] != 88)
			{
				return false;
			}
			if (base.FW[posicionCabecera + 3] != 55)
			{
				return false;
			}
			return true;
		}
	}
}
