// Stand-in for the Krypton toolkit (not served by any registry): its style enumerations, with only the values that
// the project's windows name.
namespace ComponentFactory.Krypton.Toolkit
{
    public enum PaletteBackStyle { ControlCustom2, ControlRibbon, GridBackgroundCustom1, GridBackgroundList, HeaderForm, PanelClient }

    public enum PaletteBorderStyle { HeaderPrimary }

    public enum PaletteRelativeAlign { Near, Center, Far }

    public enum HeaderStyle { Custom1, Dock, Form }

    public enum LabelStyle { NormalControl }

    public enum GridStyle { Custom1 }

    public enum DataGridViewStyle { Custom1, Mixed }
}
