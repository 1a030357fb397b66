/*
 * Draws its own bar. In fijo mode the filled width is ValorActual's share of the range, clamped to
 * 0–1. In marquesina mode a timer moves a block of AnchoBarraAnimacion pixels by 5 px every 50 ms
 * and wraps it around. Every setter invalidates the control, so the next paint shows the change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>Progress bar: a fixed value between ValorMinimo and ValorMaximo, or a block running across (marquesina).</summary>
    public partial class PGControlProgreso : Control
    {
        public enum ModoProgreso
        {
            fijo,
            marquesina
        }

        private readonly Timer _Animacion = new Timer { Interval = 50 };
        private ModoProgreso _Modo;
        private int _PosicionAnimacion;
        private double _ValorMinimo;
        private double _ValorMaximo = 100;
        private double _ValorActual;

        public PGControlProgreso()
        {
            // Double-buffered user painting keeps the repaint every 50 ms from flickering.
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
            // Wrapping at Width + AnchoBarraAnimacion lets the block leave fully off the right
            // edge: with Width 200 and a 100 px block, the position runs from 0 to 295.
            _Animacion.Tick += (s, e) => { _PosicionAnimacion = (_PosicionAnimacion + 5) % (Width + AnchoBarraAnimacion); Invalidate(); };
        }

        /// <summary>Width of the running block in marquesina mode.</summary>
        public int AnchoBarraAnimacion { get; set; } = 100;

        public ModoProgreso Modo
        {
            get { return _Modo; }
            // The timer runs only in marquesina mode.
            set { _Modo = value; _Animacion.Enabled = value == ModoProgreso.marquesina; Invalidate(); }
        }

        public double ValorMinimo
        {
            get { return _ValorMinimo; }
            set { _ValorMinimo = value; Invalidate(); }
        }

        public double ValorMaximo
        {
            get { return _ValorMaximo; }
            set { _ValorMaximo = value; Invalidate(); }
        }

        public double ValorActual
        {
            get { return _ValorActual; }
            set { _ValorActual = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle barra;
            if (_Modo == ModoProgreso.marquesina)
            {
                // The block's left edge is the position minus its width, so at position 0 it is
                // wholly off the left edge.
                barra = new Rectangle(_PosicionAnimacion - AnchoBarraAnimacion, 0, AnchoBarraAnimacion, Height);
            }
            else
            {
                double rango = _ValorMaximo - _ValorMinimo;
                // With min 0, max 100, value 25 and Width 200, the bar is 50 px; a value of 150
                // fills it; max ≤ min draws nothing.
                double parte = rango <= 0 ? 0 : Math.Max(0, Math.Min(1, (_ValorActual - _ValorMinimo) / rango));
                barra = new Rectangle(0, 0, (int)(Width * parte), Height);
            }
            e.Graphics.FillRectangle(SystemBrushes.Highlight, barra);
            // Width - 1 and Height - 1 keep the outline's right and bottom edges inside the
            // control.
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the timer stops its ticks on a disposed control.
            if (disposing)
                _Animacion.Dispose();
            base.Dispose(disposing);
        }
    }
}
