// Stand-in for the Krypton toolkit (not served by any registry): a thin subclass of the Windows Forms control
// with only the members that the project's windows use. The inner Panel takes the controls, ValuesPrimary.Heading
// is the group box's text and each button spec shows as a button above the panel.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonHeaderGroup : GroupBox, ISupportInitialize
    {
        public KryptonHeaderGroup()
        {
            ValuesPrimary = new HeaderValues(this);
            Panel = new KryptonPanel { Dock = DockStyle.Fill };
            FlowLayoutPanel botones = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.RightToLeft
            };
            ButtonSpecs = new ButtonSpecHeaderGroupCollection(botones);
            Controls.Add(Panel);
            Controls.Add(botones);
        }

        public KryptonPanel Panel { get; }

        public HeaderValues ValuesPrimary { get; }

        public ButtonSpecHeaderGroupCollection ButtonSpecs { get; }

        public HeaderStyle HeaderStylePrimary { get; set; }

        public bool HeaderVisibleSecondary { get; set; } = true;

        public PaletteBorderStyle GroupBorderStyle { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ButtonSpecHeaderGroupCollection : Collection<ButtonSpecHeaderGroup>
    {
        private readonly Control _Botones;

        public ButtonSpecHeaderGroupCollection(Control botones) { _Botones = botones; }

        public void AddRange(ButtonSpecHeaderGroup[] specs)
        {
            foreach (ButtonSpecHeaderGroup spec in specs)
                Add(spec);
        }

        protected override void InsertItem(int index, ButtonSpecHeaderGroup item)
        {
            base.InsertItem(index, item);
            _Botones.Controls.Add(item.Boton);
        }
    }
}
