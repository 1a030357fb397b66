// Stand-in for the Krypton toolkit (not served by any registry): a thin subclass of the Windows Forms control
// with only the members that the project's windows use.
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonTextBox : TextBox
    {
    }
}
