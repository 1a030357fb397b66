using System.Drawing;
using BD;
using PGNucleo;

namespace PAComun.Zonas
{
    /// <summary>How a zone is drawn: its area inside its parent zone, and whether it holds a plan image of its own.</summary>
    public class PLAConfiguracionZona : PGObjetoSerializableXML
    {
        public Rectangle Area { get; set; }

        public bool TienePlano { get; set; }
    }

    /// <summary>Coordinates of a zone on the plan of the nearest parent zone that has one.</summary>
    public static class CoordenadasTotales
    {
        public static float CoordenadaX(PLA_Zona zona)
        {
            float x = 0;
            for (PLA_Zona z = zona; z != null && !z.LeerConfiguracion().TienePlano; z = z.IDPadrePLA_Zona)
                x += z.LeerConfiguracion().Area.X;
            return x;
        }

        public static float CoordenadaY(PLA_Zona zona)
        {
            float y = 0;
            for (PLA_Zona z = zona; z != null && !z.LeerConfiguracion().TienePlano; z = z.IDPadrePLA_Zona)
                y += z.LeerConfiguracion().Area.Y;
            return y;
        }
    }
}

namespace BD
{
    public partial class PLA_Zona
    {
        /// <summary>The zone is drawn on the plan of a parent zone.</summary>
        public bool EsObjetoDePlano => !PAComun.ExtensionBD.LeerConfiguracion(this).Area.IsEmpty && DaZonaPadreConPlano(null).HasValue;

        /// <summary>The nearest parent zone that has a plan (null: none).</summary>
        public int? DaZonaPadreConPlano(BDDataContext dc)
        {
            for (PLA_Zona z = IDPadrePLA_Zona; z != null; z = z.IDPadrePLA_Zona)
                if (PAComun.ExtensionBD.LeerConfiguracion(z).TienePlano)
                    return z.ID;
            return null;
        }
    }
}
