// Stand-in for the Krypton navigator (not served by any registry): a thin subclass of the Windows Forms tab control
// with only the members that the project's windows use. Its pages are the tab pages.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace ComponentFactory.Krypton.Navigator
{
    public class KryptonNavigator : TabControl, ISupportInitialize
    {
        public KryptonNavigator()
        {
            SelectedIndexChanged += (s, e) => SelectedPageChanged?.Invoke(this, e);
        }

        public event EventHandler SelectedPageChanged;

        public TabPageCollection Pages => TabPages;

        public KryptonPage SelectedPage
        {
            get { return SelectedTab as KryptonPage; }
            set { SelectedTab = value; }
        }

        public NavigatorButton Button { get; } = new NavigatorButton();

        public NavigatorPanel Panel { get; } = new NavigatorPanel();

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class NavigatorButton
    {
        public ButtonDisplayLogic ButtonDisplayLogic { get; set; }
        public CloseButtonAction CloseButtonAction { get; set; }
        public ButtonDisplay CloseButtonDisplay { get; set; }
    }

    public class NavigatorPanel
    {
        public PaletteBackStyle PanelBackStyle { get; set; }
    }

    public enum ButtonDisplayLogic { None }

    public enum CloseButtonAction { None }

    public enum ButtonDisplay { Hide }
}
