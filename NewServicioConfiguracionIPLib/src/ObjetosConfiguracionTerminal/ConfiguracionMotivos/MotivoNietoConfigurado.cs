/*
 * Holds one configured reason entry with a parent id, text, priority, a default flag and an image
 * kept in an ImagenMotivoCodificacion. EsIgual compares all of these with another entry, image
 * bytes included. GetMotivoCodificacion copies them into a MotivoCodificacion with a fixed type
 * code. Both image setters replace the held image object rather than editing it.
 */
using System.Drawing;
using System.Linq;

namespace NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos
{
    public class MotivoNietoConfigurado
    {
        public int identificador;
        public int IdPadre;
        public string Texto;
        public int Prioridad;
        public bool EsValorPorDefecto;

        private int GetTipo()
        {
            return 1025;
        }

        /// <summary>
        /// Builds the parameter string from the default flag alone, for example "default=1" when
        /// EsValorPorDefecto is true.
        /// </summary>
        public string GetConfiguracion()
        {
            return "default=" + (EsValorPorDefecto ? "1" : "0");
        }

        public bool EsIgual(MotivoNietoConfigurado motivoNieto)
        {
            if (this.identificador != motivoNieto.identificador) return false;
            if (this.IdPadre != motivoNieto.IdPadre)return false;
            if(this.Texto != motivoNieto.Texto)return false;
            if(this.Prioridad != motivoNieto.Prioridad)return false;
            if(this.GetTipo()!= motivoNieto.GetTipo())return false;
            if(this.EsValorPorDefecto != motivoNieto.EsValorPorDefecto)return false;
            if (!EsMismaImagen(motivoNieto.BufferImagen)) return false;
            return true;
        }

        /// <summary>
        /// Returns false when only one side has an image, then uses the held image's byte
        /// comparison.
        /// </summary>
        private bool EsMismaImagen(byte[] bufferImagen)
        {
            if (_Imagen == null && bufferImagen != null) return false;
            if (_Imagen != null && bufferImagen == null) return false;
            return _Imagen.EsIgual(bufferImagen);
        }

        public MotivoCodificacion GetMotivoCodificacion()
        {
            MotivoCodificacion motivoCodificacion = new MotivoCodificacion();
            motivoCodificacion.Identificador = this.identificador;
            motivoCodificacion.IdPadre = this.IdPadre;
            motivoCodificacion.IdTipo = GetTipo();
            motivoCodificacion.Texto = this.Texto;
            motivoCodificacion.Prioridad = this.Prioridad;
            motivoCodificacion.Parametros = GetConfiguracion();
            motivoCodificacion.Imagen = new ImagenMotivoCodificacion();
            // ToArray copies the bytes, so later changes to this entry's image do not reach the
            // returned object; a null buffer stays null.
            motivoCodificacion.Imagen.BufferImagen = _Imagen.BufferImagen == null ? null : _Imagen.BufferImagen.ToArray();
            return motivoCodificacion;
        }

        //Administracion de la imagen:
        private ImagenMotivoCodificacion _Imagen;
        /// <summary>
        /// Write-only; the image is scaled to fit the new holder's default 50 by 50 limit before it
        /// is stored.
        /// </summary>
        public Image Imagen
        {
            set
            {
                _Imagen = new ImagenMotivoCodificacion();
                _Imagen.Imagen = value;
            }
        }

        /// <summary>
        /// The setter stores the bytes as given, with no scaling or conversion.
        /// </summary>
        public byte[] BufferImagen
        {
            get
            {
                if (_Imagen == null) return null;
                return _Imagen.BufferImagen;
            }
            set
            {
                _Imagen = new ImagenMotivoCodificacion();
                _Imagen.BufferImagen = value;
            }
        }

        /// <summary>
        /// Creates an image holder up front, so a new entry's buffer starts as an empty array
        /// rather than null.
        /// </summary>
        public MotivoNietoConfigurado()
        {
            _Imagen = new ImagenMotivoCodificacion();
        }
    }
}
