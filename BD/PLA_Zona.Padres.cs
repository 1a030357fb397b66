namespace BD
{
    public partial class PLA_Zona
    {
        /// <summary>Whether zona is this zone or one of the zones above it.</summary>
        public bool ExisteZonaEnPadres(PLA_Zona zona)
        {
            for (PLA_Zona z = this; z != null; z = z.IDPadrePLA_Zona)
            {
                if (z.ID == zona.ID)
                    return true;
            }
            return false;
        }
    }
}
