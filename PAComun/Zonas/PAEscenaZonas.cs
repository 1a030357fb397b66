using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BD;

namespace PAComun.Zonas
{
    /// <summary>The zones drawn on each floor plan (their areas in the plan's coordinates), read from PLA_Zonas, to find the zone at a point.</summary>
    public class PAEscenaZonas
    {
        /// <summary>A point inside a zone.</summary>
        public class PosicionZona
        {
            public int X { get; set; }
            public int Y { get; set; }
            public int? IDZona { get; set; }
        }

        private class ZonaEnPlano
        {
            public int ID;
            public int IDPlano;
            public Rectangle Area;
        }

        private List<ZonaEnPlano> _Zonas = new List<ZonaEnPlano>();

        /// <summary>Reads every zone that has an area and a parent zone with a plan.</summary>
        public void InicializarDeBD()
        {
            List<ZonaEnPlano> zonas = new List<ZonaEnPlano>();
            using (BDDataContext dc = new BDDataContext())
            {
                foreach (PLA_Zona zona in dc.PLA_Zonas.ToList())
                {
                    PLAConfiguracionZona config = ExtensionBD.LeerConfiguracion(zona);
                    int? plano = config.Area.IsEmpty ? null : zona.DaZonaPadreConPlano(dc);
                    if (plano.HasValue)
                        zonas.Add(new ZonaEnPlano { ID = zona.ID, IDPlano = plano.Value, Area = new Rectangle((int)CoordenadasTotales.CoordenadaX(zona), (int)CoordenadasTotales.CoordenadaY(zona), config.Area.Width, config.Area.Height) });
                }
            }
            _Zonas = zonas;
        }

        /// <summary>The smallest zone of the plan that holds the point (null: none).</summary>
        public int? IDZonaDePosicion(int idPlano, int x, int y)
        {
            return _Zonas.Where(z => z.IDPlano == idPlano && z.Area.Contains(x, y)).OrderBy(z => z.Area.Width * z.Area.Height).Select(z => (int?)z.ID).FirstOrDefault();
        }

        /// <summary>The point of the plan's zones nearest to (x, y); the same point when the plan has no zone.</summary>
        public PosicionZona PosicionEnZonaMasCercana(int idPlano, int x, int y)
        {
            PosicionZona mejor = new PosicionZona { X = x, Y = y };
            double distancia = double.MaxValue;
            foreach (ZonaEnPlano z in _Zonas.Where(z => z.IDPlano == idPlano))
            {
                int px = Math.Min(Math.Max(x, z.Area.Left), z.Area.Right - 1);
                int py = Math.Min(Math.Max(y, z.Area.Top), z.Area.Bottom - 1);
                double d = Math.Pow(px - x, 2) + Math.Pow(py - y, 2);
                if (d < distancia)
                {
                    distancia = d;
                    mejor = new PosicionZona { X = px, Y = py, IDZona = z.ID };
                }
            }
            return mejor;
        }
    }
}
