/*
 * Maps a scrollable window of grid indices onto pixels and paints elements in layers: the Pre list
 * first, then the grid lines when enabled, then the Post list. IniX/IniY are the first visible
 * index and NumMostradasX/Y the visible count. DimX/DimY are the pixel size of one index and
 * PosIniX/PosIniY the pixel origin. GetPosicion and GetCuadricula convert between indices and
 * pixels. A selection list marks chosen text cells with an outline, and EjecutarDesplazamiento
 * scrolls horizontally by comparing a pointer x with PosIniMoviendoX, so that field must be set
 * when the drag starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CtrlHorasTrabajadasLib
{
    public class CuadriculaBasica
    {
        [DllImport("gdi32.dll")] static extern int SetROP2(IntPtr hdc, int enDrawMode);

        #region Propiedades
        private bool _PintarCuadricula;
        private int _IniX;
        private int _IniY;
        private int _NumMostradasX;
        private int _NumMostradasY;
        private int _NumX;
        private int _NumY;
        private int _DimX;
        private int _DimY;
        private int _PosIniX;
        private int _PosIniY;
        /// <summary>
        /// Pens are picked by line index modulo the array length. The constructor creates a single
        /// pen, so every line gets the same colour.
        /// </summary>
        private Pen[] _ColorLineas;
        private List<ElementoCuadricula> _ElementosPre;
        private List<ElementoCuadricula> _ElementosPost;

        /// <summary>
        /// Pixel x from which the current drag is measured. EjecutarDesplazamiento moves it by each
        /// whole step it uses up.
        /// </summary>
        private int _PosIniMoviendoX;

        public bool PintarCuadricula
        {
            get { return _PintarCuadricula; }
            set { _PintarCuadricula = value; }
        }

        public int IniX
        {
            get { return _IniX; }
            set { _IniX = value; }
        }

        public int IniY
        {
            get { return _IniY; }
            set { _IniY = value; }
        }

        public int NumMostradasX
        {
            get { return _NumMostradasX; }
            set { _NumMostradasX = value; }
        }

        public int NumMostradasY
        {
            get { return _NumMostradasY; }
            set { _NumMostradasY = value; }
        }

        public int NumX
        {
            get { return _NumX; }
            set { _NumX = value; }
        }

        public int NumY
        {
            get { return _NumY; }
            set { _NumY = value; }
        }

        public int DimX
        {
            get { return _DimX; }
            set { _DimX = value; }
        }

        public int DimY
        {
            get { return _DimY; }
            set { _DimY = value; }
        }

        public int PosIniX
        {
            get { return _PosIniX; }
            set { _PosIniX = value; }
        }

        public int PosIniY
        {
            get { return _PosIniY; }
            set { _PosIniY = value; }
        }

        public List<ElementoCuadricula> ElementosPre
        {
            get { return _ElementosPre; }
            set { _ElementosPre = value; }
        }

        public List<ElementoCuadricula> ElementosPost
        {
            get { return _ElementosPost; }
            set { _ElementosPost = value; }
        }

        private bool _SePuedeMoverX = false;
        public bool SePuedeMoverX
        {
            get { return _SePuedeMoverX; }
            set { _SePuedeMoverX = value; }
        }

        private bool _MoviendoCuadriculaX = false;
        public bool MoviendoCuadriculaX
        {
            get { return _MoviendoCuadriculaX; }
            set { _MoviendoCuadriculaX = value; }
        }

        private bool _IniMoviendoCuadriculaX = false;
        public bool IniMoviendoCuadriculaX
        {
            get { return _IniMoviendoCuadriculaX; }
            set { _IniMoviendoCuadriculaX = value; }
        }

        public int PosIniMoviendoX
        {
            get { return _PosIniMoviendoX; }
            set { _PosIniMoviendoX = value; }
        }

        /// <summary>
        /// Pixels of pointer movement per one-column scroll step. It is the integer divisor in
        /// EjecutarDesplazamiento, so a value of zero makes that method throw.
        /// </summary>
        private int _DesplazamientoMinimoX = 8;

        public int DesplazamientoMinimoX
        {
            get { return _DesplazamientoMinimoX; }
            set { _DesplazamientoMinimoX = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Cells default to 60 by 20 pixels and grid lines are on. Nothing is visible until
        /// NumMostradasX/Y are set, and selection starts in Ninguno mode, which ignores
        /// Seleccionar.
        /// </summary>
        public CuadriculaBasica() 
        {
            _NumMostradasX = 0;
            _NumMostradasY = 0;
            _DimX = 60;
            _DimY = 20;
            _PosIniX = 0;
            _PosIniY = 0;
            _ColorLineas = new Pen[1];
            _ColorLineas[0] = new Pen(Color.FromArgb(111, 154, 210));
            _ElementosPost = new List<ElementoCuadricula>();
            _ElementosPre = new List<ElementoCuadricula>();

            _PintarCuadricula = true;

            _ElementosSeleccionados = new List<ElementoCuadricula>();
            _ModoSeleccion = TipoModoSeleccion.Ninguno;
        }
        #endregion

        #region Metodos Pinar
        /// <summary>
        /// A Periodo runs across rows from (IniX,IniY) to (FinX,FinY) and is drawn as one band per
        /// row. The first band starts at IniX and the last ends at FinX; the bands in between run
        /// from 0 to 24. Example with DimY 20 and IniY 0: a period from (20,2) to (5,3) loops i=40
        /// for the band 20..24, then i=60 for the band 0..5.
        /// </summary>
        private void OnPaintElementos(Graphics grafico, List<ElementoCuadricula> elementos)
        {
            // Pintar los elementos
            foreach (ElementoCuadricula elem in elementos)
            {
                if (elem is Periodo)
                {
                    float inicio;
                    float fin;

                    int? posIniCr = GetPosicionY(elem.IniY);
                    int? posFinCr = GetPosicionY(elem.FinY);

                    // If either the start row or the end row is outside the visible rows, the
                    // whole period is skipped, not only the hidden part.
                    if (!posIniCr.HasValue || !posFinCr.HasValue) continue;

                    for (int i = posIniCr.Value; i <= posFinCr.Value; i += _DimY)
                    {
                        if (i == posIniCr.Value)
                        {
                            inicio = elem.IniX;
                        }
                        else
                        {
                            inicio = 0;
                        }
                        if (i == posFinCr.Value)
                        {
                            fin = elem.FinX;
                        }
                        else
                        {
                            fin = 24;
                        }
                        // Clamping to the visible columns lets GetPosicionX return a value for a
                        // band that is only partly in view.
                        if (inicio < _IniX) inicio = _IniX;
                        if (fin > _IniX + _NumMostradasX) fin = _IniX + _NumMostradasX;
                        int? posIni = GetPosicionX(inicio);
                        int? posFin = GetPosicionX(fin);

                        if (!posIni.HasValue || !posFin.HasValue) continue;

                        Size tam = new Size(posFin.Value - posIni.Value, _DimY);
                        Rectangle rect = new Rectangle(new Point(posIni.Value, i), tam);

                        // Contains needs the whole band inside the grid. A band on the row index
                        // IniY + NumMostradasY is accepted by GetPosicionY but starts at the
                        // bottom edge, so it fails here and is not painted.
                        if (GetRectangulo().Contains(rect))
                        {
                            elem.OnPaint(grafico, rect);
                        }
                    }
                }
                else
                {
                    // Any other element spans from the pixel of its start cell to the pixel of its
                    // end cell. Both corners must fall in the visible range or the element is not
                    // drawn.
                    Point? posIni = GetPosicion(elem.IniX, elem.IniY);
                    Point? posFin = GetPosicion(elem.FinX, elem.FinY);

                    if (!posIni.HasValue || !posFin.HasValue) continue;

                    Size tam = new Size(posFin.Value.X - posIni.Value.X, posFin.Value.Y - posIni.Value.Y);
                    Rectangle rect = new Rectangle(posIni.Value, tam);

                    elem.OnPaint(grafico, rect);

                    // A text cell whose Identificador matches a selected element gets a 4-pixel
                    // black outline over its rectangle.
                    if (elem is CeldaTexto)
                    {
                        Pen lapiz = new Pen(Color.Black, 4);
                        foreach (ElementoCuadricula elemSel in _ElementosSeleccionados)
                        {
                            if (elem.Identificador == elemSel.Identificador)
                            {
                                grafico.DrawRectangle(lapiz, rect);
                            }
                        }
                    }
                }
            }
        }

        private void OnPaintElementosPre(Graphics grafico)
        {
            OnPaintElementos(grafico, _ElementosPre);
        }
        
        private void OnPaintElementosPost(Graphics grafico)
        {
            OnPaintElementos(grafico, _ElementosPost);
        }

        /// <summary>
        /// The number of lines is capped by NumX/NumY, but their length always spans
        /// NumMostradasX/Y. Example: with NumMostradasX 10 and NumX 7, eight vertical lines are
        /// drawn at offsets 0 to 7 times DimX, while the horizontal lines still run across 10
        /// columns.
        /// </summary>
        private void OnPaintCuadricula(Graphics grafico)
        {   
            int numCol = _ColorLineas.Count();
            int iX = _NumMostradasX;
            if (_NumMostradasX > _NumX) iX = _NumX;
            int iY = _NumMostradasY;
            if (_NumMostradasY > _NumY) iY = _NumY;
            
            for (int iColX = 0; iColX <= iX; ++iColX)
            {
                grafico.DrawLine(_ColorLineas[iColX % numCol]
                    , _PosIniX + iColX * _DimX, _PosIniY
                    , _PosIniX + iColX * _DimX, _PosIniY + _NumMostradasY * _DimY);
            }
            for (int iColY = 0; iColY <= iY; ++iColY)
            {
                grafico.DrawLine(_ColorLineas[(iColY) % numCol]
                    , _PosIniX, _PosIniY + iColY * _DimY
                    , _PosIniX + _NumMostradasX * _DimX, _PosIniY + iColY * _DimY);
            }
        }
        #endregion

        #region Metodos
        /// <summary>
        /// The order sets the layering: Pre elements lie under the grid lines and Post elements are
        /// drawn over them.
        /// </summary>
        public void OnPaint(Graphics grafico)
        {
            OnPaintElementosPre(grafico);
            if (_PintarCuadricula) OnPaintCuadricula(grafico);
            OnPaintElementosPost(grafico);
        }

        /// <summary>
        /// Pixel area of the visible window. Period bands are painted only when they fit entirely
        /// inside it.
        /// </summary>
        public Rectangle GetRectangulo()
        {
            return new Rectangle(_PosIniX, _PosIniY, _DimX * _NumMostradasX, _DimY * _NumMostradasY);
        }

        /// <summary>
        /// Both ends are inclusive, so index IniX + NumMostradasX maps to the grid's right border.
        /// Fractional indices are allowed: with PosIniX 0, IniX 6 and DimX 60, an index of 7.5
        /// gives 90.
        /// </summary>
        public int? GetPosicionX(float indiceX)
        {
            if (indiceX < _IniX) return null;
            else if (indiceX > _IniX + _NumMostradasX) return null;
            else return (int)(_PosIniX + (indiceX - _IniX) * _DimX);
        }

        public int? GetPosicionY(float indiceY)
        {
            if (indiceY < _IniY) return null;
            else if (indiceY > _IniY + _NumMostradasY) return null;
            else return (int)(_PosIniY + (indiceY - _IniY) * _DimY);
        }

        public Point? GetPosicion(float indiceX, float indiceY)
        {
            int? posX = GetPosicionX(indiceX);
            int? posY = GetPosicionY(indiceY);

            if (!posX.HasValue || !posY.HasValue) return null;
            else return new Point((int)posX, (int)posY);
        }

        /// <summary>
        /// Inverse of GetPosicionX; the result is fractional and the upper bound is exclusive. With
        /// PosIniX 0, DimX 60 and IniX 6, posX 90 gives 1.5, so the result is 7.5. With
        /// NumMostradasX 10, posX 600 gives 10, so the result is null.
        /// </summary>
        public float? GetCuadriculaX(int posX)
        {
            float? indice = (posX - _PosIniX) / (float)DimX;

            if (indice < 0) return null;
            else if (indice >= _NumMostradasX) return null;
            else return _IniX + indice;
        }

        public float? GetCuadriculaY(int posY)
        {
            // Unlike GetCuadriculaX, the division here is between ints, so the row comes out
            // whole: with PosIniY 0 and DimY 20, posY 45 gives 2 before IniY is added.
            float? indice = (posY - _PosIniY) / DimY;

            if (indice < 0) return null;
            else if (indice >= _NumMostradasY) return null;
            else return _IniY + indice;
        }

        /// <summary>
        /// Removes at most one element with the same start cell and the same runtime type, then
        /// appends the new one, so it paints last in the Pre layer. The break right after Remove
        /// stops the foreach from continuing over the list it just changed, which would throw.
        /// </summary>
        public void SetElementoPre(ElementoCuadricula nuevoElemento)
        {
            foreach (ElementoCuadricula elem in _ElementosPre)
            {
                if (elem.IniX == nuevoElemento.IniX &&
                    elem.IniY == nuevoElemento.IniY &&
                    elem.GetType().ToString() == nuevoElemento.GetType().ToString())
                {
                    _ElementosPre.Remove(elem);
                    break;
                }
            }
            _ElementosPre.Add(nuevoElemento);
        }

        /// <summary>
        /// Same replace-then-append rule as SetElementoPre, applied to the Post layer.
        /// </summary>
        public void SetElementoPost(ElementoCuadricula nuevoElemento)
        {
            foreach (ElementoCuadricula elem in _ElementosPost)
            {
                if (elem.IniX == nuevoElemento.IniX &&
                    elem.IniY == nuevoElemento.IniY &&
                    elem.GetType().ToString() == nuevoElemento.GetType().ToString())
                {
                    _ElementosPost.Remove(elem);
                    break;
                }
            }
            _ElementosPost.Add(nuevoElemento);
        }

        public void BorrarElementosPost()
        {
            _ElementosPost.Clear();
        }

        public void BorrarElementosPre()
        {
            _ElementosPre.Clear();
        }

        /// <summary>
        /// Keeps only the elements whose start row equals the given row. The column variants below
        /// filter on IniX in the same way.
        /// </summary>
        public void BorrarElementosPreExceptoFila(int fila)
        {
            _ElementosPre.RemoveAll(x => x.IniY != fila);
        }

        public void BorrarElementosPreByFila(int fila)
        {
            _ElementosPre.RemoveAll(x => x.IniY == fila);
        }

        public void BorrarElementosPostExceptoFila(int fila)
        {
            _ElementosPost.RemoveAll(x => x.IniY != fila);
        }

        public void BorrarElementosPostByFila(int fila)
        {
            _ElementosPost.RemoveAll(x => x.IniY == fila);
        }

        public void BorrarElementoPreByColumna(int columna)
        {
            _ElementosPre.RemoveAll(x => x.IniX == columna);
        }

        public void BorrarElementoPostByColumna(int columna)
        {
            _ElementosPost.RemoveAll(x => x.IniX == columna);
        }

        public void BorrarElementoPreExceptoColumna(int columna)
        {
            _ElementosPre.RemoveAll(x => x.IniX != columna);
        }

        public void BorrarElementoPostExceptoColumna(int columna)
        {
            _ElementosPost.RemoveAll(x => x.IniX != columna);
        }

        /// <summary>
        /// Returns the first text cell whose start cell matches. Other element types at the same
        /// cell are passed over, and the result is null when there is no match.
        /// </summary>
        public CeldaTexto GetCeldaTextoPost(int indiceX, int indiceY)
        {
            foreach (ElementoCuadricula elem in _ElementosPost)
            {
                if (!(elem is CeldaTexto)) continue;
                else if (elem.IniX == indiceX && elem.IniY == indiceY)
                {
                    return elem as CeldaTexto;
                }
            }
            return null;
        }

        public CeldaTexto GetCeldaTextoPre(int indiceX, int indiceY)
        {
            foreach (ElementoCuadricula elem in _ElementosPre)
            {
                if (!(elem is CeldaTexto)) continue;
                else if (elem.IniX == indiceX && elem.IniY == indiceY)
                {
                    return elem as CeldaTexto;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on Identificador only. If several text cells share an id, the earliest in the
        /// list wins.
        /// </summary>
        public CeldaTexto GetCeldaTextoPostByIdentificador(int identificador)
        {
            foreach (ElementoCuadricula elem in _ElementosPost)
            {
                if (!(elem is CeldaTexto)) continue;
                else if (elem.Identificador == identificador)
                {
                    return elem as CeldaTexto;
                }
            }
            return null;
        }

        public CeldaTexto GetCeldaTextoPreByIdentificador(int identificador)
        {
            foreach (ElementoCuadricula elem in _ElementosPre)
            {
                if (!(elem is CeldaTexto)) continue;
                else if (elem.Identificador == identificador)
                {
                    return elem as CeldaTexto;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same rectangle as GetRectangulo. Rectangle.Contains excludes the right and
        /// bottom edges.
        /// </summary>
        public bool ContienePunto(Point punto)
        {
            Rectangle rectangulo = new Rectangle(_PosIniX, _PosIniY, _DimX * _NumMostradasX, _DimY * _NumMostradasY);
            return rectangulo.Contains(punto);
        }

        /// <summary>
        /// Hit-tests only circular and rectangular marks, adding Post matches before Pre matches,
        /// so overlapping marks are all returned.
        /// </summary>
        public List<ElementoCuadricula> GetElementosByPunto(Point punto)
        {
            List<ElementoCuadricula> lista = new List<ElementoCuadricula>();

            foreach (ElementoCuadricula elem in _ElementosPost)
            {
                if (!(elem is MarcaCircular) && !(elem is MarcaRectangular)) continue;
                else if (elem.ContienePunto(punto))
                {
                    lista.Add(elem);
                }
            }

            foreach (ElementoCuadricula elem in _ElementosPre)
            {
                if (!(elem is MarcaCircular) && !(elem is MarcaRectangular)) continue;
                else if (elem.ContienePunto(punto))
                {
                    lista.Add(elem);
                }
            }

            return lista;
        }

        /// <summary>
        /// Tests every element type and returns the first hit. Post is searched first because it is
        /// painted on top.
        /// </summary>
        public ElementoCuadricula GetElementoByPunto(Point punto)
        {
            foreach (ElementoCuadricula elem in _ElementosPost)
            {
                if (elem.ContienePunto(punto)) return elem;
            }
            foreach (ElementoCuadricula elem in _ElementosPre)
            {
                if (elem.ContienePunto(punto)) return elem;
            }
            return null;
        }
        #endregion

        #region Seleccion
        private List<ElementoCuadricula> _ElementosSeleccionados;

        public enum TipoModoSeleccion : int
        {
            Ninguno = 0,
            SeleccionSimple,
            SeleccionMultiple
        }

        private TipoModoSeleccion _ModoSeleccion;
        public TipoModoSeleccion ModoSeleccion
        {
            get { return _ModoSeleccion; }
            set { _ModoSeleccion = value; }
        }


        /// <summary>
        /// Clears the selection first, so in Ninguno mode the call only empties it. In both other
        /// modes it selects the first element with the given id, searching Post and then Pre.
        /// </summary>
        public void Seleccionar(int idElemento)
        {
            _ElementosSeleccionados.Clear();

            switch (_ModoSeleccion)
            {
                case TipoModoSeleccion.Ninguno:
                    break;
                case TipoModoSeleccion.SeleccionSimple:
                case TipoModoSeleccion.SeleccionMultiple:
                    foreach (ElementoCuadricula elem in _ElementosPost)
                    {
                        if (elem.Identificador == idElemento)
                        {
                            _ElementosSeleccionados.Add(elem);
                            return;
                        }
                    }
                    foreach (ElementoCuadricula elem in _ElementosPre)
                    {
                        if (elem.Identificador == idElemento)
                        {
                            _ElementosSeleccionados.Add(elem);
                            return;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Ninguno clears the selection and SeleccionSimple replaces it. SeleccionMultiple appends
        /// without checking the list, so calling twice with the same id adds the element twice.
        /// </summary>
        public void IncluirSeleccion(int idElemento)
        {
            switch (_ModoSeleccion)
            {
                case TipoModoSeleccion.Ninguno:
                    _ElementosSeleccionados.Clear();
                    break;
                case TipoModoSeleccion.SeleccionSimple:
                    {
                        _ElementosSeleccionados.Clear();
                        foreach (ElementoCuadricula elem in _ElementosPost)
                        {
                            if (elem.Identificador == idElemento)
                            {
                                _ElementosSeleccionados.Add(elem);
                                return;
                            }
                        }
                        foreach (ElementoCuadricula elem in _ElementosPre)
                        {
                            if (elem.Identificador == idElemento)
                            {
                                _ElementosSeleccionados.Add(elem);
                                return;
                            }
                        }
                    }
                    break;
                case TipoModoSeleccion.SeleccionMultiple:
                    {
                        foreach (ElementoCuadricula elem in _ElementosPost)
                        {
                            if (elem.Identificador == idElemento)
                            {
                                _ElementosSeleccionados.Add(elem);
                                return;
                            }
                        }
                        foreach (ElementoCuadricula elem in _ElementosPre)
                        {
                            if (elem.Identificador == idElemento)
                            {
                                _ElementosSeleccionados.Add(elem);
                                return;
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Removes only the first selected element with that id. Returning right after Remove keeps
        /// the foreach from going on over the changed list.
        /// </summary>
        public void QuitarSeleccion(int idElemento)
        {
            foreach (ElementoCuadricula elem in _ElementosSeleccionados)
            {
                if (elem.Identificador == idElemento)
                {
                    _ElementosSeleccionados.Remove(elem);
                    return;
                }
            }
        }
        public void QuitarSeleccion()
        {
            _ElementosSeleccionados.Clear();
        }

        public int NumSeleccionados()
        {
            return _ElementosSeleccionados.Count;
        }
        #endregion

        #region MetodosDesplazamiento

        /// <summary>
        /// Integer division counts whole steps from the drag origin, so moving the pointer left
        /// scrolls forward. Example with a step of 8: origin 100 and nuevaPosX 75 give 25/8 = 3, so
        /// IniX grows by 3. A move under 8 pixels returns false and leaves the origin unchanged.
        /// </summary>
        public bool EjecutarDesplazamiento(int nuevaPosX, int nuevaPosY)
        {
            int numDesplazamientos = (PosIniMoviendoX - nuevaPosX) / _DesplazamientoMinimoX;

            if (numDesplazamientos == 0) return false;

            int nuevoIni = _IniX + numDesplazamientos;

            // Clamps the new start to the range 0 to NumX - NumMostradasX. When NumX is smaller
            // than NumMostradasX, the first clamp goes negative and the next line resets it to 0.
            if (nuevoIni + _NumMostradasX > _NumX) nuevoIni = NumX - _NumMostradasX;
            if (nuevoIni < 0) nuevoIni = 0;

            bool cambiado = false;
            if(nuevoIni != _IniX) cambiado = true;
            _IniX = nuevoIni;

            // The origin moves by exactly the steps used up (24 in the example, giving 76), so
            // leftover pixels count toward the next call. It moves even when clamping kept IniX
            // the same, so pushing past the end does not build up.
            _PosIniMoviendoX -= numDesplazamientos * _DesplazamientoMinimoX;

            return cambiado;
        }
        #endregion
    }
}
