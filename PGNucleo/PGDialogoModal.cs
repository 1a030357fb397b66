/*
 * Builds the dialog only when Mostrar is called: the given control is docked to fill, a 30-pixel
 * description label sits above it and a 30-pixel button panel below, and ShowDialog blocks until
 * the form closes. Both buttons route through Cerrar, which sets OK or Cancel and closes unless
 * the subscribed handler refuses.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PGNucleo
{
    /// <summary>
    /// A modal dialog that shows a control under a title and a description, with Aceptar and Cancelar; it closes when
    /// the handler of the button pressed (OnAceptar, OnCancelar) answers true.
    /// </summary>
    public class PGDialogoModal : Form
    {
        public delegate bool Delegate_Boton(object sender);

        public enum TModo
        {
            DialogoAceptarCancelar,
            DialogoAceptar
        }

        public event Delegate_Boton OnAceptar;

        public event Delegate_Boton OnCancelar;

        public Control Control { get; private set; }

        public Button BotonAceptar { get; } = new Button { Text = "Aceptar", Dock = DockStyle.Right };

        public Button BotonCancelar { get; } = new Button { Text = "Cancelar", Dock = DockStyle.Right };

        public PGDialogoModal()
        {
            StartPosition = FormStartPosition.CenterParent;
            BotonAceptar.Click += (s, e) => Cerrar(OnAceptar, DialogResult.OK);
            BotonCancelar.Click += (s, e) => Cerrar(OnCancelar, DialogResult.Cancel);
        }

        private void Cerrar(Delegate_Boton manejador, DialogResult resultado)
        {
            // A null handler counts as consent, so a button with no subscriber always closes; with
            // several handlers on one event, only the last one's return value decides.
            if (manejador == null || manejador(this))
            {
                DialogResult = resultado;
                Close();
            }
        }

        public DialogResult Mostrar(string titulo, string descripcion, Control control, TModo modo)
        {
            Text = titulo;
            Control = control;
            Panel botones = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            botones.Controls.Add(BotonCancelar);
            botones.Controls.Add(BotonAceptar);
            BotonCancelar.Visible = modo == TModo.DialogoAceptarCancelar;
            control.Dock = DockStyle.Fill;
            // Added before the label and the button panel so that, docked last, it takes only the
            // space they leave.
            Controls.Add(control);
            Controls.Add(new Label { Text = descripcion, Dock = DockStyle.Top, Height = 30 });
            Controls.Add(botones);
            // The extra 60 pixels are the label and the button panel; for example, a 300x200
            // control gives a 300x260 client area.
            ClientSize = new Size(control.Width, control.Height + 60);
            return ShowDialog();
        }
    }
}
