/*
 * Sets up a CuadriculaBasica, adds its elements through SetElementoPre and SetElementoPost, paints
 * it once onto a white in-memory bitmap that is saved as PNG, then asks the same grid which
 * element lies under one point.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using CtrlHorasTrabajadasLib;

namespace EjemploCuadricula
{
    /// <summary>
    /// Ejemplo: cuadricula de 24 horas x 3 dias con un periodo, una marca y una celda de texto,
    /// pintada en un PNG; escribe el elemento que hay bajo un punto.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // The first argument, if there is one, names the output file; otherwise cuadricula.png
            // is written.
            string fichero = args.Length > 0 ? args[0] : "cuadricula.png";

            CuadriculaBasica cuadricula = new CuadriculaBasica();
            cuadricula.NumX = 24;
            cuadricula.NumY = 3;
            cuadricula.NumMostradasX = 12;
            cuadricula.NumMostradasY = 3;
            cuadricula.PosIniX = 60;

            cuadricula.SetElementoPre(new Periodo { Identificador = 1, IniX = 8, IniY = 1, FinX = 11.5f, FinY = 1 });
            cuadricula.SetElementoPost(new MarcaCircular { Identificador = 2, IniX = 8, IniY = 1.5f, FinX = 8, FinY = 1.5f });
            cuadricula.SetElementoPost(new CeldaTexto { Identificador = 3, Contenido = "Lunes", IniX = 0, IniY = 0, FinX = 2, FinY = 1 });

            // The bitmap is 60 + 12*60 + 1 = 781 by 3*20 + 1 = 61 pixels, and both it and the
            // Graphics are disposed when the block ends.
            using (Bitmap imagen = new Bitmap(60 + 12 * 60 + 1, 3 * 20 + 1))
            using (Graphics grafico = Graphics.FromImage(imagen))
            {
                grafico.Clear(Color.White);
                cuadricula.OnPaint(grafico);
                imagen.Save(fichero, ImageFormat.Png);
            }

            // The point is x = 60 + 8*60 = 540, y = 30; a null result prints nada.
            Point punto = new Point(60 + 8 * 60, 30);
            ElementoCuadricula elem = cuadricula.GetElementoByPunto(punto);
            Console.WriteLine("Guardado " + fichero);
            Console.WriteLine("En " + punto + ": " + (elem == null ? "nada" : elem.GetType().Name + " " + elem.Identificador));
        }
    }
}
