/*
 * A parent reason holds an id, text, priority, optional icon code, origin and staff bitmasks, an
 * image, and a list of child reasons that are unique by Identificador. SetMotivo attaches a child,
 * replacing any child with the same id and stamping this parent's id on it. EsIgual compares two
 * parents field by field, then matches children by id regardless of order, then compares image
 * bytes. GetMotivosCodificacion flattens the parent and then each child's encodings into one list
 * for transmission. Image size and format are kept in fields and copied onto the image object
 * whenever they are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos
{
	public class MotivoPadreConfigurado
	{
        /// <summary>
        /// The NuevaVersion bit is inside every origin value: alarma is 0x0101, tarea 0x0102,
        /// tareaPlanificada 0x0104.
        /// </summary>
        public enum TipoOrigen
        {
            NuevaVersion = 0x0100,
            alarma = NuevaVersion|0x0001,
            tarea = NuevaVersion|0x0002,
            tareaPlanificada = NuevaVersion|0x0004
        }

        public enum TipoPersonal
        {
            Enfermera = 0x0002,
            Limpieza = 0x0004,
            Medico = 0x0008,
            Mantenimiento = 0x0010,
            Auxiliar = 0x0020
        }

        public int Identificador;
        public string Texto;

        /// <summary>
        /// Only grows through SetTipoOrigen; no member clears bits.
        /// </summary>
        private int _MascaraOrigen;
        private int _MascaraPersonal;

        public int Prioridad;

        private int _DimImagenX;
        private int _DimImagenY;
        private int _FormatoImagen;
        private ImagenMotivoCodificacion _Imagen;

        /// <summary>
        /// Null means no icon; in EsIgual two nulls compare equal, and null against a value does
        /// not.
        /// </summary>
        public int? IdCodigoIcono;

        public int MascaraOrigen { get { return _MascaraOrigen; } }

        public void SetTipoOrigen(TipoOrigen tipo)
        {
            _MascaraOrigen |= (int)tipo;
        }

        public int GetTipoOrigen()
        {
            return MascaraOrigen;
        }

        /// <summary>
        /// Because alarma already contains NuevaVersion, the test needs both 0x0100 and 0x0001. A
        /// mask of 0x0103 makes OrigenEnAlarma and OrigenEnTarea both true, while 0x0001 alone
        /// makes neither true.
        /// </summary>
        public bool OrigenEnAlarma { get { return ((_MascaraOrigen & (int)(TipoOrigen.NuevaVersion | TipoOrigen.alarma)) == (int)(TipoOrigen.NuevaVersion | TipoOrigen.alarma)); } }
        public bool OrigenEnTarea { get { return ((_MascaraOrigen & (int)(TipoOrigen.NuevaVersion | TipoOrigen.tarea)) == (int)(TipoOrigen.NuevaVersion | TipoOrigen.tarea)); } }
        public bool OrigenEnTareaPlanificada { get { return ((_MascaraOrigen & (int)(TipoOrigen.NuevaVersion | TipoOrigen.tareaPlanificada)) == (int)(TipoOrigen.NuevaVersion | TipoOrigen.tareaPlanificada)); } }

        public void SetTipoPersonal(TipoPersonal tipoPersonal)
        {
            _MascaraPersonal |= (int)tipoPersonal;
        }

        public int GetTipoPersonal()
        {
            return _MascaraPersonal;
        }

        /// <summary>
        /// Bit tests on the staff mask; each is true when its flag has been OR-ed in by
        /// SetTipoPersonal.
        /// </summary>
        private bool AplicaEnfermera { get { return ((_MascaraPersonal & (int)TipoPersonal.Enfermera) == (int)TipoPersonal.Enfermera); } }
        private bool AplicaMedico { get { return ((_MascaraPersonal & (int)TipoPersonal.Medico) == (int)TipoPersonal.Medico); } }
        private bool AplicaAuxiliar { get { return ((_MascaraPersonal & (int)TipoPersonal.Auxiliar) == (int)TipoPersonal.Auxiliar); } }
        private bool AplicaMantenimiento { get { return ((_MascaraPersonal & (int)TipoPersonal.Mantenimiento) == (int)TipoPersonal.Mantenimiento); } }
        private bool AplicaLimpieza { get { return ((_MascaraPersonal & (int)TipoPersonal.Limpieza) == (int)TipoPersonal.Limpieza); } }

        private List<MotivoHijoConfigurado> _Motivos = new List<MotivoHijoConfigurado>();
        /// <summary>
        /// Keeps child ids unique: a child with an existing id replaces the old one. The new child
        /// goes to the end of the list, so replacing changes the order.
        /// </summary>
        public void SetMotivo(MotivoHijoConfigurado newMotivo)
        {
            //Elimino el posiblemente existente
            MotivoHijoConfigurado anterior = _Motivos.FirstOrDefault(x => x.Identificador == newMotivo.Identificador);
            if (anterior != null)
                _Motivos.Remove(anterior);

            newMotivo.IdPadre = Identificador;

            //Agrego el nuevo
            _Motivos.Add(newMotivo);
        }

        public int NumMotivos
        {
            get
            {
                return _Motivos.Count();
            }
        }

        /// <summary>
        /// An index outside 0 to NumMotivos - 1 throws.
        /// </summary>
        private MotivoHijoConfigurado GetMotivoByIndice(int indice)
        {
            return _Motivos[indice];
        }

        private MotivoHijoConfigurado GetMotivoByIdentificador(int identificador)
        {
            return _Motivos.FirstOrDefault(x => x.Identificador == identificador);
        }

        /// <summary>
        /// The cheap scalar checks run before the child and image comparisons. Since SetMotivo
        /// keeps ids unique, matching counts plus every child being found by id means both sides
        /// hold the same set of ids, whatever their order.
        /// </summary>
        public bool EsIgual(MotivoPadreConfigurado motivoPadre)
        {
            if (motivoPadre.NumMotivos != NumMotivos)
                return false;

            if (Identificador != motivoPadre.Identificador)
                return false;

            if (GetTipoOrigen() != motivoPadre.GetTipoOrigen())
                return false;

            if (GetTipoPersonal() != motivoPadre.GetTipoPersonal())
                return false;

            if (Texto != motivoPadre.Texto)
                return false;

            if (Prioridad != motivoPadre.Prioridad)
                return false;

            if (IdCodigoIcono != motivoPadre.IdCodigoIcono)
                return false;

            foreach(MotivoHijoConfigurado motivo in _Motivos)
            {
                MotivoHijoConfigurado motivoEncontrado = motivoPadre.GetMotivoByIdentificador(motivo.Identificador);
                if (motivoEncontrado == null)
                    return false;

                if (!motivo.EsIgual(motivoEncontrado))
                    return false;
            }

            // A parent that differs only in its image returns false here.
            if (!EsMismaImagen(motivoPadre.BufferImagen))
                return false;

            return true;
        }

        /// <summary>
        /// Copies the image bytes with ToArray so the encoding does not share the buffer. A null
        /// BufferImagen stays null.
        /// </summary>
        private MotivoCodificacion GetMotivoCodificacion()
        {
            MotivoCodificacion codificacion = new MotivoCodificacion();
            codificacion.Identificador = Identificador;
            // IdTipo gets the whole origin mask, NuevaVersion bit included, e.g. 0x0101 for an
            // alarm.
            codificacion.IdTipo = GetTipoOrigen();
            codificacion.MascaraPersonal = GetTipoPersonal();
            codificacion.Texto = Texto;
            codificacion.Prioridad = Prioridad;

            codificacion.Imagen = new ImagenMotivoCodificacion();
            codificacion.Imagen.BufferImagen = _Imagen.BufferImagen == null ? null : _Imagen.BufferImagen.ToArray();
            codificacion.Imagen.FormatoImagen = _FormatoImagen;

            codificacion.IdCodigoIcono = IdCodigoIcono;

            return codificacion;
        }

        /// <summary>
        /// Order is this parent first, then each child's encodings in list order. A parent with two
        /// children that each yield one entry gives three entries.
        /// </summary>
        public List<MotivoCodificacion> GetMotivosCodificacion()
        {
            List<MotivoCodificacion> motivos = new List<MotivoCodificacion>();

            motivos.Add(GetMotivoCodificacion());

            foreach (MotivoHijoConfigurado motivo in _Motivos)
                motivos.AddRange(motivo.GetMotivosCodificacion());

            return motivos;
        }

        /// <summary>
        /// The X and Y setters store the value and also copy it to the current image object.
        /// </summary>
        public int DimImagenX
        {
            get
            {
                return _DimImagenX;
            }
            set
            {
                _DimImagenX = value;
                if (_Imagen != null)
                    _Imagen.DimMaxImagenX = _DimImagenX;
            }
        }

        public int DimImagenY
        {
            get
            {
                return _DimImagenY;
            }
            set
            {
                _DimImagenY = value;
                if (_Imagen != null)
                    _Imagen.DimMaxImagenY = _DimImagenY;
            }
        }

        /// <summary>
        /// Stored in the field, which GetMotivoCodificacion reads, and copied to the image object.
        /// </summary>
        public int FormatoImagen
        {
            get
            {
                return _FormatoImagen;
            }
            set
            {
                _FormatoImagen = value;
                if (_Imagen != null)
                    _Imagen.FormatoImagen = _FormatoImagen;
            }
        }

        /// <summary>
        /// Write-only. Size limits and format are copied onto the image object before the Image is
        /// assigned, so they are in place when it receives the picture.
        /// </summary>
        public Image Imagen
        {
            set
            {
                _Imagen.DimMaxImagenX = _DimImagenX;
                _Imagen.DimMaxImagenY = _DimImagenY;
                _Imagen.FormatoImagen = _FormatoImagen;
                _Imagen.Imagen = value;
            }
        }

        /// <summary>
        /// The setter builds a fresh image object holding only the bytes. That object's size limits
        /// and format are its own defaults, not the values stored in the fields, until DimImagenX,
        /// DimImagenY or FormatoImagen is set again.
        /// </summary>
        public byte[] BufferImagen
        {
            get
            {
                if (_Imagen == null)
                    return null;
                return _Imagen.BufferImagen;
            }
            set
            {
                _Imagen = new ImagenMotivoCodificacion();
                _Imagen.BufferImagen = value;
            }
        }

        /// <summary>
        /// Returns false when exactly one side has an image, and otherwise defers to the image
        /// object's byte comparison.
        /// </summary>
        private bool EsMismaImagen(byte[] bufferImagen)
        {
            if (_Imagen == null && bufferImagen != null)
                return false;

            if (_Imagen != null && bufferImagen == null)
                return false;

            return _Imagen.EsIgual(bufferImagen);
        }
        /// <summary>
        /// Starts with an empty image and copies its default size limits and format into the
        /// fields, so both begin with the same values.
        /// </summary>
        public MotivoPadreConfigurado()
        {
            _Imagen = new ImagenMotivoCodificacion();

            _DimImagenX = _Imagen.DimMaxImagenX;
            _DimImagenY = _Imagen.DimMaxImagenY;
            _FormatoImagen = _Imagen.FormatoImagen;
        }
	}
}
