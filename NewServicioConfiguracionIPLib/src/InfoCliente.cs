using System.Drawing;
using System.Linq;

namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// A client (patient) of a terminal's zone as written to TER_TerminalPacienteCama, with the
    /// photo of TER_ImagenPaciente (JPEG 100x250, as the staff photos).
    /// </summary>
    public class InfoCliente
    {
        public int Identificador { get; set; }
        public string Nombre { get; set; }
        public string Observaciones { get; set; }
        public string Cama { get; set; }
        public bool Procesado { get; set; }
        public byte[] BufferImagen { get; set; }

        public Image Imagen
        {
            set { BufferImagen = value == null ? null : GestorImagen.TransformarImagen(value, 100, 250, GestorImagen.TipoFormato.JPEG); }
        }

        public bool EsMismaImagen(byte[] imagen)
        {
            if (BufferImagen == null || imagen == null) return BufferImagen == imagen;
            return BufferImagen.SequenceEqual(imagen);
        }
    }
}
