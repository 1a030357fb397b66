using System.Collections.Generic;
using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>A tooltip that shows a title and a text per control.</summary>
    public class PGToolTip : ToolTip
    {
        readonly Dictionary<Control, string> _Titulos = new Dictionary<Control, string>();
        readonly Dictionary<Control, string> _Textos = new Dictionary<Control, string>();

        public void SetTitulo(Control control, string titulo) { _Titulos[control] = titulo; Mostrar(control); }

        public void SetTexto(Control control, string texto) { _Textos[control] = texto; Mostrar(control); }

        void Mostrar(Control control)
        {
            _Titulos.TryGetValue(control, out string titulo);
            _Textos.TryGetValue(control, out string texto);
            SetToolTip(control, string.IsNullOrEmpty(titulo) ? texto : string.IsNullOrEmpty(texto) ? titulo : titulo + "\n" + texto);
        }
    }

    public partial class PGVentanaServicio
    {
        /// <summary>The window's tooltips (titles and texts of its controls).</summary>
        public PGToolTip ToolTipVentana { get; } = new PGToolTip();

        /// <summary>Stops laying the window out while it is rebuilt; ResumePaint lays it out again.</summary>
        public void SuspendPaint() => SuspendLayout();

        public void ResumePaint() => ResumeLayout(true);
    }
}
