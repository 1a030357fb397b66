using System;
using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>Progress bar: a fixed value between ValorMinimo and ValorMaximo, or a running marquee.</summary>
    public partial class PGControlProgreso : ProgressBar
    {
        public enum ModoProgreso
        {
            fijo,
            marquesina
        }

        private double _ValorMinimo;
        private double _ValorMaximo = 100;
        private double _ValorActual;

        /// <summary>Width of the moving block in marquee mode.</summary>
        public int AnchoBarraAnimacion { get; set; } = 100;

        public ModoProgreso Modo
        {
            get { return Style == ProgressBarStyle.Marquee ? ModoProgreso.marquesina : ModoProgreso.fijo; }
            set { Style = value == ModoProgreso.marquesina ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous; }
        }

        public double ValorMinimo
        {
            get { return _ValorMinimo; }
            set { _ValorMinimo = value; Actualizar(); }
        }

        public double ValorMaximo
        {
            get { return _ValorMaximo; }
            set { _ValorMaximo = value; Actualizar(); }
        }

        public double ValorActual
        {
            get { return _ValorActual; }
            set { _ValorActual = value; Actualizar(); }
        }

        private void Actualizar()
        {
            double rango = _ValorMaximo - _ValorMinimo;
            Value = rango <= 0 ? 0 : (int)Math.Round(Math.Max(0, Math.Min(1, (_ValorActual - _ValorMinimo) / rango)) * 100);
        }
    }
}
