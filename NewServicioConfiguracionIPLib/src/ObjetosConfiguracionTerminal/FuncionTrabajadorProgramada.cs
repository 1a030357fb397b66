/*
 * Holds a worker configuration in the form it is programmed into a terminal: cards as plain code
 * strings, type and permissions as ints, and the menu as its serialized string. Its image is
 * converted to 100 by 250 JPEG, a size fixed here that differs from the static size the configured
 * worker uses.
 */
using System.Collections.Generic;
using System.Drawing;

namespace NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal
{
    class FuncionTrabajadorProgramada
    {
        /// <summary>
        /// Starts with an empty card list and no image.
        /// </summary>
        public FuncionTrabajadorProgramada()
        {
            Tarjetas = new List<string>();
            BufferImagen = null;
        }
        public int IdTrabajador;
        public string NombreCompleto;
        public string PIN;
        public int? MaxTiempoPresencia;
        public List<string> Tarjetas;
        public int IdTipo;
        public int Permiso;
        public string OpcionesMenu;

        public byte[] BufferImagen { get; set; }
        /// <summary>
        /// Write-only; null clears the buffer, and any other image is converted at the fixed size
        /// before it is stored.
        /// </summary>
        public Image Imagen
        {
            set
            {
                if (value == null)
                {
                    BufferImagen = null;
                    return;
                }
                BufferImagen = Servicio_ConfiguracionIP.GestorImagen.TransformarImagen(value, 100, 250, Servicio_ConfiguracionIP.GestorImagen.TipoFormato.JPEG);
            }
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise the lengths and every byte must
        /// match.
        /// </summary>
        public bool EsMismaImagen(byte[] newImagen)
        {
            if (BufferImagen == null && newImagen == null) return true;
            if (BufferImagen == null && newImagen != null) return false;
            if (BufferImagen != null && newImagen == null) return false;
            if (BufferImagen.Length != newImagen.Length) return false;
            for (int i = 0; i < BufferImagen.Length; i++)
            {
                if (BufferImagen[i] != newImagen[i]) return false;
            }
            return true;
        }
        public bool EsMismaImagen(Image imagen)
        {
            byte[] newImagen = Servicio_ConfiguracionIP.GestorImagen.TransformarImagen(imagen, 100, 250, Servicio_ConfiguracionIP.GestorImagen.TipoFormato.JPEG);
            return EsMismaImagen(newImagen);
        }
    }
}
