// Stand-in for the Krypton toolkit (not served by any registry): its context menu, with only the members that the
// project's windows use. Show opens a Windows Forms ContextMenuStrip made from the items; clicking one raises the
// item's Click with the item as sender.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public abstract class KryptonContextMenuItemBase : Component
    {
    }

    public class KryptonContextMenuCollection : Collection<KryptonContextMenuItemBase>
    {
    }

    public class KryptonContextMenuItems : KryptonContextMenuItemBase
    {
        public KryptonContextMenuCollection Items { get; } = new KryptonContextMenuCollection();
    }

    public class KryptonContextMenuSeparator : KryptonContextMenuItemBase
    {
    }

    public class KryptonContextMenuItem : KryptonContextMenuItemBase
    {
        public event EventHandler Click;

        public string Text { get; set; }

        public string ExtraText { get; set; }

        public Image Image { get; set; }

        public bool Enabled { get; set; } = true;

        public object Tag { get; set; }

        public void PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class KryptonContextMenu : Component
    {
        public KryptonContextMenuCollection Items { get; } = new KryptonContextMenuCollection();

        public object Tag { get; set; }

        public void Show(object caller)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (KryptonContextMenuItemBase grupo in Items)
            {
                // Only KryptonContextMenuItems groups become entries; a separator or other entry
                // placed directly in Items is skipped here, though Krypton shows it.
                if (!(grupo is KryptonContextMenuItems items))
                    continue;
                foreach (KryptonContextMenuItemBase item in items.Items)
                {
                    if (item is KryptonContextMenuItem mi)
                    {
                        // ExtraText becomes a tooltip here; Krypton draws it as text inside the
                        // item.
                        ToolStripMenuItem tsi = new ToolStripMenuItem(mi.Text, mi.Image) { Enabled = mi.Enabled, ToolTipText = mi.ExtraText };
                        tsi.Click += (s, e) => mi.PerformClick();
                        menu.Items.Add(tsi);
                    }
                    else if (item is KryptonContextMenuSeparator)
                        menu.Items.Add(new ToolStripSeparator());
                }
            }
            menu.Show(Cursor.Position);
        }
    }
}
