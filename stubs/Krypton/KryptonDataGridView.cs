// Stand-in for the Krypton toolkit (not served by any registry): a thin subclass of the Windows Forms control
// with only the members that the project's windows use.
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonDataGridView : DataGridView
    {
        public DataGridViewStyles GridStyles { get; } = new DataGridViewStyles();

        public PaletteDataGridViewAll StateCommon { get; } = new PaletteDataGridViewAll();
    }
}
