using System;
using System.Windows.Forms;

namespace PGNucleo
{
    public partial class GestorClase
    {
        public partial class Campo
        {
            /// <summary>The user changed this field (raised with the form's ValorCambiado).</summary>
            public event Delegate_ValorCambiado ValorCambiado;

            internal void OnValorCambiado(GestorClase gc, EventArgs e) => ValorCambiado?.Invoke(gc, this, e);
        }

        public partial class CampoTexto
        {
            /// <summary>The text is hidden as it is typed.</summary>
            public bool Password { get; set; }

            internal override Control CrearEditor() => new TextBox { ReadOnly = SoloLectura, UseSystemPasswordChar = Password };
        }
    }
}
