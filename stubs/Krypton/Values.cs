// Stand-in for the Krypton toolkit (not served by any registry): the value objects of its controls, with only the
// members that the project's windows use. Their text goes to the Windows Forms control that owns them.
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class LabelValues
    {
        private readonly Control _Control;

        public LabelValues(Control control) { _Control = control; }

        public string Text
        {
            get { return _Control.Text; }
            set { _Control.Text = value; }
        }
    }

    public class ButtonValues : LabelValues
    {
        public ButtonValues(Control control) : base(control) { }
    }

    public class HeaderValues
    {
        private readonly Control _Control;

        public HeaderValues(Control control) { _Control = control; }

        public string Heading
        {
            get { return _Control.Text; }
            set { _Control.Text = value; }
        }

        public string Description { get; set; }

        public Image Image { get; set; }
    }
}
