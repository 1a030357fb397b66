namespace PAComun.Tipos
{
    /// <summary>The pending actions of an alarm as the terminals see them (SBA_TipoAccions.ID).</summary>
    public static class AccionesPendientes
    {
        public enum Tipos
        {
            First = 3,
            Normal = 4,
            Codificacion = 5
        }
    }
}
