/*
 * Checks CuadriculaBasica's geometry, painting, element lists, selection and drag scrolling on the
 * fixed layout built by NuevaCuadricula. Painting tests render into an 800×61 bitmap through
 * OnPaint and sample pixels at computed cell positions. The point-lookup test paints before it
 * queries, so its results come after a paint has run.
 */
using System.Drawing;
using CtrlHorasTrabajadasLib;
using Xunit;

namespace PAServidor.Tests.Part003
{
    public class CuadriculaBasicaTests
    {
        // 12 columnas de 60 px a partir de x=60, 3 filas de 20 px.
        private static CuadriculaBasica NuevaCuadricula()
        {
            CuadriculaBasica c = new CuadriculaBasica();
            // NumX 24 columns in total with 12 shown lets IniX range from 0 to 12, the limit the
            // scrolling test hits.
            c.NumX = 24;
            c.NumY = 3;
            c.NumMostradasX = 12;
            c.NumMostradasY = 3;
            c.PosIniX = 60;
            return c;
        }

        private static Bitmap Pintar(CuadriculaBasica c)
        {
            // A height of 61 covers the three 20 px rows (y 0 to 59) plus the bottom line at y=60.
            Bitmap imagen = new Bitmap(800, 61);
            using (Graphics g = Graphics.FromImage(imagen))
            {
                g.Clear(Color.White);
                c.OnPaint(g);
            }
            return imagen;
        }

        [Fact]
        public void OnPaint_PintaPeriodoYLineasSobreEl()
        {
            CuadriculaBasica c = NuevaCuadricula();
            c.SetElementoPre(new Periodo { Identificador = 1, IniX = 8, IniY = 1, FinX = 11.5f, FinY = 1 });

            using (Bitmap imagen = Pintar(c))
            {
                // Column 9 spans x 600 to 659 and row 1 spans y 20 to 39. So (630, 30) lies inside
                // the period from column 8 to 11.5 and must be red.
                Assert.Equal(Color.Red.ToArgb(), imagen.GetPixel(60 + 9 * 60 + 30, 30).ToArgb());
                // Las lineas van encima de los elementos Pre.
                Assert.Equal(Color.FromArgb(111, 154, 210).ToArgb(), imagen.GetPixel(60 + 9 * 60, 30).ToArgb());
                // Fuera del periodo (columna 11.5 en adelante) queda el fondo.
                Assert.Equal(Color.White.ToArgb(), imagen.GetPixel(60 + 11 * 60 + 45, 30).ToArgb());
            }
        }

        [Fact]
        public void Coordenadas_ConvierteIndicesYPixelesConDesplazamiento()
        {
            CuadriculaBasica c = NuevaCuadricula();
            c.IniX = 2;

            // With IniX 2, index 3.5 is 1.5 columns past the first shown one: 60 + 1.5×60 = 150.
            Assert.Equal(60 + 90, c.GetPosicionX(3.5f));
            // Index 1 is scrolled off to the left, so it has no pixel position.
            Assert.Null(c.GetPosicionX(1));
            // Index 14 (2 + 12) is the right edge of the last shown column, x=780, and is still
            // accepted.
            Assert.Equal(60 + 12 * 60, c.GetPosicionX(14));
            // Column 2 is the first shown one, so x=60. Row 2 is at 2×20 = 40, which shows rows
            // are not scrolled.
            Assert.Equal(new Point(60, 40), c.GetPosicion(2, 2));
            Assert.Equal(3.5f, c.GetCuadriculaX(60 + 90));
            // Unlike GetPosicionX(14), the reverse mapping of x=780 returns null, because that
            // edge is outside the grid.
            Assert.Null(c.GetCuadriculaX(60 + 12 * 60));
            // y=39 would be 1.95 rows, but the result is the whole row index 1.
            Assert.Equal(1f, c.GetCuadriculaY(39));
            // Width 12×60 = 720 and height 3×20 = 60, starting at x=60.
            Assert.Equal(new Rectangle(60, 0, 720, 60), c.GetRectangulo());
            Assert.True(c.ContienePunto(new Point(60, 0)));
            Assert.False(c.ContienePunto(new Point(59, 0)));
        }

        [Fact]
        public void Elementos_PostSustituyeMismoTipoYCeldaYSeBorranPorFilaYColumna()
        {
            CuadriculaBasica c = NuevaCuadricula();
            c.SetElementoPost(new CeldaTexto { Identificador = 1, IniX = 0, IniY = 0, FinX = 1, FinY = 1 });
            // Same type and same cell, so element 2 replaces element 1.
            c.SetElementoPost(new CeldaTexto { Identificador = 2, IniX = 0, IniY = 0, FinX = 1, FinY = 1 });
            // A MarcaCircular on the same cell is a different type and is kept, which gives the
            // count of 3.
            c.SetElementoPost(new MarcaCircular { Identificador = 3, IniX = 0, IniY = 0, FinX = 0, FinY = 0 });
            c.SetElementoPost(new CeldaTexto { Identificador = 4, IniX = 1, IniY = 2, FinX = 2, FinY = 3 });

            Assert.Equal(3, c.ElementosPost.Count);
            Assert.Equal(2, c.GetCeldaTextoPost(0, 0).Identificador);
            Assert.Equal(4, c.GetCeldaTextoPostByIdentificador(4).Identificador);

            // Only element 4 (rows 2 to 3) touches row 2. Elements 2 and 3, both at column 0, are
            // then removed by the column call, leaving the list empty.
            c.BorrarElementosPostByFila(2);
            Assert.Null(c.GetCeldaTextoPost(1, 2));
            c.BorrarElementoPostByColumna(0);
            Assert.Empty(c.ElementosPost);
        }

        [Fact]
        public void GetElementosByPunto_TrasPintarEncuentraSoloLaMarca()
        {
            CuadriculaBasica c = NuevaCuadricula();
            c.SetElementoPre(new Periodo { Identificador = 1, IniX = 8, IniY = 1, FinX = 11.5f, FinY = 1 });
            MarcaCircular marca = new MarcaCircular { Identificador = 2, IniX = 9, IniY = 1.5f, FinX = 9, FinY = 1.5f };
            c.SetElementoPost(marca);
            Pintar(c).Dispose();

            // The mark sits at column 9, row 1.5, that is (600, 30); this point is 2 px right and
            // 2 px below it.
            Point punto = new Point(60 + 9 * 60 + 2, 32);
            Assert.Same(marca, c.GetElementoByPunto(punto));
            Assert.Equal(new ElementoCuadricula[] { marca }, c.GetElementosByPunto(punto));
            // At (660, 30) there is only the Pre period. GetElementoByPunto returns it, while
            // GetElementosByPunto returns an empty list.
            Assert.Equal(1, c.GetElementoByPunto(new Point(60 + 10 * 60, 30)).Identificador);
            Assert.Empty(c.GetElementosByPunto(new Point(60 + 10 * 60, 30)));
        }

        [Fact]
        public void Seleccion_CuentaSeleccionadosYRecuadraLaCeldaTexto()
        {
            CuadriculaBasica c = NuevaCuadricula();
            c.SetElementoPost(new CeldaTexto { Identificador = 1, Contenido = "Lunes", IniX = 0, IniY = 0, FinX = 2, FinY = 1 });
            c.SetElementoPost(new CeldaTexto { Identificador = 2, IniX = 0, IniY = 1, FinX = 2, FinY = 2 });

            // In the default mode Seleccionar leaves nothing selected.
            c.Seleccionar(1);
            Assert.Equal(0, c.NumSeleccionados());

            c.ModoSeleccion = CuadriculaBasica.TipoModoSeleccion.SeleccionMultiple;
            c.Seleccionar(1);
            c.IncluirSeleccion(2);
            Assert.Equal(2, c.NumSeleccionados());
            c.QuitarSeleccion(2);
            Assert.Equal(1, c.NumSeleccionados());

            using (Bitmap imagen = Pintar(c))
            {
                // Only cell 1 is still selected, so its frame is black at the top row, while cell
                // 2's area stays unframed.
                Assert.Equal(Color.Black.ToArgb(), imagen.GetPixel(60 + 60, 1).ToArgb());
                Assert.NotEqual(Color.Black.ToArgb(), imagen.GetPixel(60 + 60, 41).ToArgb());
            }
        }

        [Fact]
        public void EjecutarDesplazamiento_MueveIniXPorColumnasEnterasDentroDeNumX()
        {
            CuadriculaBasica c = NuevaCuadricula();
            // PosIniMoviendoX is the x where the drag is taken to have started.
            c.PosIniMoviendoX = 100;

            // A 5 px move changes nothing and returns false.
            Assert.False(c.EjecutarDesplazamiento(95, 0));
            Assert.True(c.EjecutarDesplazamiento(75, 0));
            Assert.Equal(3, c.IniX);
            // The origin lands at 76, not at the 75 passed in, so one pixel of this drag stays
            // unconsumed for the next call.
            Assert.Equal(76, c.PosIniMoviendoX);

            // Moving left raises IniX. Large drags clamp it to 12 (NumX minus NumMostradasX) one
            // way and to 0 the other.
            Assert.True(c.EjecutarDesplazamiento(-1000, 0));
            Assert.Equal(12, c.IniX);
            Assert.True(c.EjecutarDesplazamiento(5000, 0));
            Assert.Equal(0, c.IniX);
        }
    }
}
