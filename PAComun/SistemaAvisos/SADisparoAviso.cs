using System;

namespace PAComun.SistemaAvisos
{
    /// <summary>A firing (disparo) of a notice: which notice, which firing row, and when.</summary>
    public partial class SADisparoAviso
    {
        public int IDDisparoAviso { get; set; }

        public int IDAviso { get; set; }

        public DateTime Fecha { get; set; }
    }
}
