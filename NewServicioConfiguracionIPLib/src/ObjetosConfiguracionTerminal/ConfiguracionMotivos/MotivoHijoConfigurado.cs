/*
 * Holds one child coding reason: its scalar fields, a dictionary of named parameters, a list of
 * grandchild reasons and an image holder that is created in the constructor and replaced whenever
 * Imagen or BufferImagen is set. EsIgual compares two children field by field, then their
 * parameters, then their grandchildren (each through MotivoNietoConfigurado.EsIgual), and finally
 * the image bytes, stopping at the first difference. GetMotivosCodificacion flattens the child and
 * its grandchildren into MotivoCodificacion objects for the terminal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos
{
    /// <summary>
    /// Second-level coding reason (child). It holds key=value parameters and its own grandchild
    /// reasons.
    /// </summary>
    public class MotivoHijoConfigurado
    {
        /// <summary>
        /// SetMotivoNieto copies this value into each grandchild's IdPadre when the grandchild is
        /// added, so set it first. Changing it later leaves grandchildren already added with the
        /// old parent id.
        /// </summary>
        public int Identificador;
        public int IdPadre;
        public string Texto;
        public int Prioridad;
        public bool PermitirVacio;
        public TipoParametro Tipo;
        private Dictionary<string, string> _ValorParametro = new Dictionary<string, string>();
        private List<MotivoNietoConfigurado> _Motivos = new List<MotivoNietoConfigurado>();
        public int GetTipo()
        {
            return (int)Tipo;
        }
        public enum TipoParametro
        {
            Decimal = 513,
            ListaSeleccion = 514,
            Texto = 515,
            Booleano = 516
        }
        public void SetParametroConfiguracion(string parametro, string valor)
        {
            // The indexer adds a new key or overwrites an existing one. Repeated calls with the
            // same key keep only the last value, and NumParametrosConfiguracion does not grow.
            _ValorParametro[parametro] = valor;
        }
        public string GetParametroConfiguracion(string parametro)
        {
            if (!_ValorParametro.ContainsKey(parametro))
            {
                // A missing key and a key stored with a null value both return null, so callers
                // cannot tell them apart here.
                return null;
            }
            return _ValorParametro[parametro];
        }
        public bool ContieneParametroConfiguracion(string parametro, string valor)
        {
            if (!_ValorParametro.ContainsKey(parametro))
            {
                return false;
            }
            return _ValorParametro[parametro] == valor;
        }
        public int NumParametrosConfiguracion { get { return _ValorParametro.Count; } }

        /// <summary>
        /// Produces "k1=v1;k2=v2;" following the dictionary's enumeration order. Comparisons use
        /// EsIgualConfiguracion, which ignores order.
        /// </summary>
        public string GetConfiguracion()
        {
            string resultado = "";
            for (int i = 0; i < _ValorParametro.Count; i++)
            {
                // Keys and Values are walked at the same index, which keeps each key with its own
                // value. Example: adding "min"="0" and then "max"="10" gives "min=0;max=10;".
                resultado = resultado + String.Format("{0}={1};", _ValorParametro.Keys.ElementAt(i), _ValorParametro.Values.ElementAt(i));
            }
            return resultado;
        }
        /// <summary>
        /// A grandchild with the same identifier replaces the existing one, and it is re-parented
        /// to this reason. The one added last ends up at the end of the list.
        /// </summary>
        public void SetMotivoNieto(MotivoNietoConfigurado newMotivo)
        {
            newMotivo.IdPadre = Identificador;
            MotivoNietoConfigurado motivoExistente = _Motivos.FirstOrDefault(x => x.identificador == newMotivo.identificador);
            if (motivoExistente != null)
            {
                _Motivos.Remove(motivoExistente);
            }
            newMotivo.IdPadre = this.Identificador;
            _Motivos.Add(newMotivo);
        }

        public int NumMotivos { get { return _Motivos.Count(); } }

        public MotivoNietoConfigurado GetMotivoByIndice(int indice)
        {
            // The index follows insertion order, but replacing a grandchild moves it to the end.
            // An index outside 0 to NumMotivos-1 throws.
            return _Motivos[indice];
        }
        public MotivoNietoConfigurado GetMotivoByIdentificador(int identifiador)
        {
            // Returns null when no grandchild has that identifier.
            return _Motivos.FirstOrDefault(x => x.identificador == identifiador);
        }

        private bool EsIgualConfiguracion(MotivoHijoConfigurado motivoHijo)
        {
            // Keys are unique, so equal counts plus every pair of this reason being found in the
            // other mean both hold the same pairs. Example: {a=1,b=2} against {b=2,a=1} matches,
            // while {a=1} against {a=2} does not.
            if (this.NumParametrosConfiguracion != motivoHijo.NumParametrosConfiguracion) return false;
            for (int i = 0; i < this.NumParametrosConfiguracion; i++)
            {
                if (!motivoHijo.ContieneParametroConfiguracion(this._ValorParametro.Keys.ElementAt(i), this._ValorParametro.Values.ElementAt(i)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Grandchildren are matched by identifier, so their order does not affect equality.
        /// </summary>
        private bool EsIgualMotivos(MotivoHijoConfigurado motivoHijo)
        {
            if (this.NumMotivos != motivoHijo.NumMotivos) return false;
            foreach (MotivoNietoConfigurado motivoNieto in this._Motivos)
            {
                MotivoNietoConfigurado motivoEncontrado = motivoHijo.GetMotivoByIdentificador(motivoNieto.identificador);
                if (motivoEncontrado == null) return false;
                // The grandchild comparison includes IdPadre, so grandchildren under reasons with
                // different identifiers never match.
                if (!motivoEncontrado.EsIgual(motivoNieto)) return false;
            }
            return true;
        }

        public bool EsIgual(MotivoHijoConfigurado motivoHijo)
        {
            if (this.Identificador != motivoHijo.Identificador) return false;
            if (this.IdPadre != motivoHijo.IdPadre) return false;
            if (this.Texto != motivoHijo.Texto) return false;
            if (this.Prioridad != motivoHijo.Prioridad) return false;
            // GetTipo is the enum cast to int, so this compares the same thing as Tipo.
            if (this.GetTipo() != motivoHijo.GetTipo()) return false;
            if (this.PermitirVacio != motivoHijo.PermitirVacio) return false;
            if (this.Tipo != TipoParametro.Booleano)
            {
                if (this.PermitirVacio != motivoHijo.PermitirVacio) return false;
            }
            if (!EsIgualConfiguracion(motivoHijo)) return false;
            if (!EsIgualMotivos(motivoHijo)) return false;
            if (!EsMismaImagen(motivoHijo.BufferImagen)) return false;
            return true;
        }

        private bool EsMismaImagen(byte[] bufferImagen)
        {
            if (_Imagen == null && bufferImagen != null) return false;
            if (_Imagen != null && bufferImagen == null) return false;
            return _Imagen.EsIgual(bufferImagen);
        }


        private MotivoCodificacion GetMotivoCodificacion()
        {
            MotivoCodificacion cod = new MotivoCodificacion
            {
                Identificador = Identificador,
                IdPadre = IdPadre,
                Texto = this.Texto,
                Prioridad = this.Prioridad,
                IdTipo = GetTipo(),
                Parametros = GetConfiguracion(),

            };
            // The terminal receives the flag as the number 1 or 0.
            cod.PermitirVacio = this.PermitirVacio ? 1 : 0;
            cod.Imagen = new ImagenMotivoCodificacion();
            // ToArray copies the bytes, so the outgoing reason does not share a buffer with this
            // one. A null buffer stays null.
            cod.Imagen.BufferImagen = _Imagen.BufferImagen == null ? null : _Imagen.BufferImagen.ToArray();
            return cod;
        }

        /// <summary>
        /// The child comes first, followed by its grandchildren in insertion order.
        /// </summary>
        public List<MotivoCodificacion> GetMotivosCodificacion()
        {
            //Primero el motivo hijo
            List<MotivoCodificacion> listaResultado = new List<MotivoCodificacion>();
            listaResultado.Add(GetMotivoCodificacion());
            foreach (MotivoNietoConfigurado motivoNieto in _Motivos)
            {
                listaResultado.Add(motivoNieto.GetMotivoCodificacion());
            }
            return listaResultado;
        }

        //Administracion de la imagen:
        private ImagenMotivoCodificacion _Imagen;
        public Image Imagen
        {
            set
            {
                // A new holder is created each time, so the image is rescaled using the default
                // 50x50 limits and format 0. Any limits set on an earlier holder are lost.
                _Imagen = new ImagenMotivoCodificacion();
                _Imagen.Imagen = value;
            }
        }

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
                // The bytes are stored as given, without rescaling or re-encoding. Equality checks
                // later compare them byte for byte.
                _Imagen.BufferImagen = value;
            }
        }

        public MotivoHijoConfigurado()
        {
            // Starting with an empty holder means BufferImagen begins as an empty array rather
            // than null.
            _Imagen = new ImagenMotivoCodificacion();
        }
    }
}
