using System;
using System.Drawing;
using ComponentFactory.Krypton.Toolkit;

namespace PGNucleo
{
    public static partial class PGUtilidades
    {
        /// <summary>A context-menu item with its text, description, image and tag that calls the handler when clicked.</summary>
        public static KryptonContextMenuItem CrearMenuItem(string texto, string descripcion, Image imagen, object tag, EventHandler alPulsar)
        {
            KryptonContextMenuItem item = new KryptonContextMenuItem { Text = texto, ExtraText = descripcion, Image = imagen, Tag = tag };
            if (alPulsar != null)
                item.Click += alPulsar;
            return item;
        }
    }
}
