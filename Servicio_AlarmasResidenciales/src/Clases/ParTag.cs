namespace Servicio_AlarmasResidenciales.Clases
{
    /// <summary>An attention card's tag and the profile it gets in the terminals' access table.</summary>
    public class ParTag
    {
        public ulong Tag;
        public byte Perfil;
    }
}
