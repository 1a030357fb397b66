using PGNucleo;

namespace PAComun.SistemaAvisos.Eventos
{
    /// <summary>Part 016 created the notice Aviso.</summary>
    public partial class SAEvento_NuevoAvisoCreado : PGEvento
    {
        public SAAviso Aviso { get; set; }
    }
}
