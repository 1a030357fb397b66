// Stand-in for the Krypton navigator (not served by any registry): a thin subclass of the Windows Forms tab page
// with only the members that the project's windows use.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Navigator
{
    public class KryptonPage : TabPage, ISupportInitialize
    {
        public Size AutoHiddenSlideSize { get; set; }

        public int Flags { get; set; }

        public bool LastVisibleSet { get; set; }

        public string UniqueName { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
