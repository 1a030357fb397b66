namespace BD
{
    public partial class SBA_TipoAccion
    {
        /// <summary>An alarm coded from a nurse console.</summary>
        public const int CODIF = 6;

        /// <summary>A task done by hand (from a console).</summary>
        public const int MANUAL = 7;
    }
}
