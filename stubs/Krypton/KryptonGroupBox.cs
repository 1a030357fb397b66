// Stand-in for the Krypton toolkit (not served by any registry): a thin subclass of the Windows Forms control
// with only the members that the project's windows use.
// The inner Panel takes the controls; Values.Heading is the group box's text.
using System.ComponentModel;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonGroupBox : GroupBox, ISupportInitialize
    {
        public KryptonGroupBox()
        {
            Values = new HeaderValues(this);
            Panel = new KryptonPanel { Dock = DockStyle.Fill };
            Controls.Add(Panel);
        }

        public KryptonPanel Panel { get; }

        public HeaderValues Values { get; }

        public PaletteBackStyle GroupBackStyle { get; set; }

        public PaletteBorderStyle GroupBorderStyle { get; set; }

        public PaletteTriple StateNormal { get; } = new PaletteTriple();

        public void BeginInit() { }
        public void EndInit() { }
    }
}
