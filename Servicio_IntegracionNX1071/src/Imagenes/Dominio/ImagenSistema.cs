/*
 * Extends Imagen with plain settings stored for a system image (Jpeg element type, Orden, Tiempo,
 * Ampliar, colour strings, Salvapantallas, MainPac). It adds no behaviour of its own.
 */
using Servicio_IntegracionNX1071.Imagenes.Dominio.Enum;

namespace Servicio_IntegracionNX1071.Imagenes.Dominio
{
    public class ImagenSistema: Imagen
    {
        #region Propiedades
        public TipoElementoImagen Jpeg { get; set; }
        public int Orden { get; set; }
        public int Tiempo { get; set; }
        public int Ampliar { get; set; }
        public string ColorFg { get; set; }
        public string ColorBg { get; set; }
        public int Salvapantallas { get; set; }
        public int MainPac { get; set; }
        #endregion
    }
}
