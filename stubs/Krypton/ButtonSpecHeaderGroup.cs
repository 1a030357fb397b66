// Stand-in for the Krypton toolkit (not served by any registry): a header button spec, with only the members that
// the project's windows use. Its text and image go to the Windows Forms button that the header group shows.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class ButtonSpecHeaderGroup : Component
    {
        internal readonly Button Boton = new Button { AutoSize = true };

        public ButtonSpecHeaderGroup()
        {
            Boton.Click += (s, e) => Click?.Invoke(this, e);
        }

        public event EventHandler Click;

        public string UniqueName { get; set; }

        public string Text
        {
            get { return Boton.Text; }
            set { Boton.Text = value; }
        }

        public Image Image
        {
            get { return Boton.Image; }
            set { Boton.Image = value; }
        }
    }
}
