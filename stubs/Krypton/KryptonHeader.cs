// Stand-in for the Krypton toolkit (not served by any registry): a thin subclass of the Windows Forms control
// with only the members that the project's windows use.
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonHeader : Label
    {
        public KryptonHeader() { Values = new HeaderValues(this); }

        public HeaderValues Values { get; }

        public HeaderStyle HeaderStyle { get; set; }

        public PaletteTriple StateCommon { get; } = new PaletteTriple();
    }
}
