/*
 * An image prepared for a console: its ID, a bounding box (800x480 unless a configuration
 * overrides it), an optional linked code, its pixel format and its converted pixel buffer, with
 * helpers that hash the buffer or render it as text.
 */
using static PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen;
using Servicio_IntegracionNX1071.Tools;

namespace Servicio_IntegracionNX1071.Imagenes.Dominio
{
    public class Imagen
    {
        #region Propiedades
        public int IdImagen { get; set; }
        public int DimMaxImagenX { get; set; } = 800;
        public int DimMaxImagenY { get; set; } = 480;
        public int? IDNX0389 { get; set; } = null;
        public TipoFormato Formato { get; internal set; }
        public byte[] Buffer { get; set; }
        #endregion

        #region Operaciones
        public string GetHash(IHash hash)
        {
            // A null buffer gives an empty string without calling the hasher, but an empty
            // non-null buffer is still hashed.
            if (Buffer == null)
                return "";
            return hash.GetHash(Buffer).ByteArrayToString();
        }

        public string ImagenToString()
        {
            if (Buffer == null)
                return null;
            // BitConverter yields text such as "AB-CD-EF"; removing the dashes gives "ABCDEF", two
            // hex digits per byte.
            return System.BitConverter.ToString(Buffer).Replace("-", "");
        }
        #endregion
    }
}
