/*
 * Lets the user edit the test line's message: the caller sets Configuracion before showing the
 * form, Load copies its Mensaje into the text box, and the OK button writes the text back into
 * that same object.
 */
using System;
using System.Windows.Forms;

namespace Servicio_Telefonia.Drivers_Lineas
{
    public partial class FLineaTest_Configuracion : ComponentFactory.Krypton.Toolkit.KryptonForm
    {
        private LineaTest.ConfiguracionLinea _Configuracion;

        public LineaTest.ConfiguracionLinea Configuracion
        {
            get { return _Configuracion; }
            set { _Configuracion = value; }
        }
        public FLineaTest_Configuracion()
        {
            InitializeComponent();
        }

        private void LineaTest_Configuracion_Load(object sender, EventArgs e)
        {
            _EMensaje.Text = Configuracion.Mensaje;
        }

        /// <summary>
        /// Runs as OK closes the dialog, so the caller reads the edited text from Configuracion
        /// afterwards.
        /// </summary>
        private void _BAceptar_Click(object sender, EventArgs e)
        {
            Configuracion.Mensaje = _EMensaje.Text;
        }
    }
}
