// Stand-in for the Krypton toolkit (not served by any registry): the palette state objects of its controls, with
// only the members that the project's windows set. They keep the values; nothing is painted from them.
using System.Drawing;

namespace ComponentFactory.Krypton.Toolkit
{
    public class PaletteBack
    {
        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
    }

    public class PaletteContentText
    {
        public Font Font { get; set; }
        public PaletteRelativeAlign TextH { get; set; }
    }

    public class PaletteContent : PaletteContentText
    {
        public PaletteContentText ShortText { get; } = new PaletteContentText();
    }

    public class PaletteTriple
    {
        public PaletteBack Back { get; } = new PaletteBack();
        public PaletteContent Content { get; } = new PaletteContent();
    }

    public class PaletteDataGridViewAll
    {
        public PaletteBackStyle BackStyle { get; set; }
        public PaletteBack Background { get; } = new PaletteBack();
        public PaletteTriple HeaderColumn { get; } = new PaletteTriple();
        public PaletteTriple DataCell { get; } = new PaletteTriple();
    }

    public class DataGridViewStyles
    {
        public DataGridViewStyle Style { get; set; }
        public PaletteBackStyle StyleBackground { get; set; }
        public GridStyle StyleColumn { get; set; }
        public GridStyle StyleDataCells { get; set; }
        public GridStyle StyleRow { get; set; }
    }
}
